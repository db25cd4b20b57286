/*
 * Hosts the application shell, with a CatapultVM as DataContext whose ActiveViewModel switches
 * between the splash, viewer and export screens in response to routed commands. Viewing minimizes
 * the window, decides whether temp storage and a progress dialog are needed, then awaits
 * ViewVM.ExecuteViewerAsync. A completed view shuts the application down; a cancel or error
 * returns to the splash screen.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Runtime.ExceptionServices;
using System.Reflection;

using Pririren.Client;
using Pririren.Catapult;
using Pririren.Catapult.ViewModels;
using Pririren.Catapult.Configuration;

namespace Pririren.Catapult
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : Window
	{
		public MainWindow()
		{
			// The DataContext is set before InitializeComponent, so the markup's bindings first
			// see a CatapultVM already showing the splash screen.
			DataContext = new CatapultVM() { ActiveViewModel = new SplashVM() };
			InitializeComponent();
		}

		private void Splash_Executed(object sender, ExecutedRoutedEventArgs args)
		{
			var catapultVM = LayoutRoot.VM<CatapultVM>();
			catapultVM.ActiveViewModel = new SplashVM();
		}

		private async void View_Executed(object sender, ExecutedRoutedEventArgs args)
		{
			// The window stays minimized while viewing and is restored only on cancel or error in
			// the finally block.
			WindowState = WindowState.Minimized;
			var catapultVM = LayoutRoot.VM<CatapultVM>();

			var vm = new ViewVM(catapultVM.Configuration.ViewerConfiguration);
			vm.ViewCompleted += ShutdownApplication;
			catapultVM.ActiveViewModel = vm;

			Actions.Applying.ProgressDialog dialog = null;
			var canExport = false;
			var cdDrive = false;
			var encrypted = false;
			try
			{
				vm.ApplyingVM.State = Actions.Applying.ApplyingState.Applying;
				canExport = Actions.Exporter.CanExportToPath(Path.GetTempPath(), vm.Configuration.CacheReserve);
				cdDrive = new DriveInfo(Assembly.GetEntryAssembly().Location).DriveType == DriveType.CDRom;
				encrypted = Actions.Exporter.IsEncrypted(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "DICOMDIR"));
				if (!canExport)
				{
					// Temp space matters only when data must be copied: a CD-ROM source with
					// CacheCDRomDataLocally, or an encrypted DICOMDIR with
					// DecryptDicomToTempStorage. For example, with no space, a CD source and
					// caching off, viewing still proceeds. This early return still runs finally,
					// which sees Error and restores the splash screen.
					if ((vm.Configuration.CacheCDRomDataLocally && cdDrive) || (vm.Configuration.DecryptDicomToTempStorage && encrypted))
					{
						vm.ApplyingVM.State = Actions.Applying.ApplyingState.Error;
						MessageBox.Show($"Insufficient free space in target directory '{Path.GetTempPath()}'", "Insufficient Free Space", MessageBoxButton.OK, MessageBoxImage.Stop);
						return;
					}
				}
				if (canExport)
				{
					// The progress dialog appears only in those copy cases; the message is
					// "Decrypting" whenever the DICOMDIR is encrypted, even if CD caching is what
					// triggered the dialog.
					if ((vm.Configuration.CacheCDRomDataLocally && cdDrive) || (vm.Configuration.DecryptDicomToTempStorage && encrypted))
					{
						if (encrypted)
						{
							vm.ApplyingVM.Message = "Decrypting";
						}
						else
						{
							vm.ApplyingVM.Message = "Getting Application Ready";
						}

						dialog = new Actions.Applying.ProgressDialog(vm.ApplyingVM)
						{
							Owner = Application.Current.MainWindow,
							WindowState = WindowState.Normal,
							Topmost = true
						};

						dialog.Show();
					}
				}

				await vm.ExecuteViewerAsync();

				vm.ApplyingVM.State = Actions.Applying.ApplyingState.Done;
			}
			catch (OperationCanceledException)
			{
				vm.ApplyingVM.State = Actions.Applying.ApplyingState.Canceled;
				MessageBox.Show("View Canceled", "Catapult - Canceled", MessageBoxButton.OK, MessageBoxImage.Exclamation);

				// NOTE: Need to create a new token source, as the old one can't be used anymore.
				vm.ApplyingVM.CancellationSource = new CancellationTokenSource();
			}
			catch (Exception ex)
			{
				vm.ApplyingVM.State = Actions.Applying.ApplyingState.Error;
				MessageBox.Show($"Unable to View DICOM Files\nReason: {ex.Message}", "Catapult - ERROR", MessageBoxButton.OK, MessageBoxImage.Error);
			}
			finally
			{
				if (canExport)
				{
					// Repeats the opening condition so Close targets the dialog that was shown
					// above.
					if ((vm.Configuration.CacheCDRomDataLocally && cdDrive) || (vm.Configuration.DecryptDicomToTempStorage && encrypted))
					{
						dialog.Close();
					}
				}

				// On success the window stays minimized and shutdown comes from the ViewCompleted
				// handler; only cancel or error bring the splash screen back.
				if (vm.ApplyingVM.State == Actions.Applying.ApplyingState.Canceled
					|| vm.ApplyingVM.State == Actions.Applying.ApplyingState.Error)
				{
					catapultVM.ActiveViewModel = new SplashVM();
					WindowState = WindowState.Normal;
				}
			}
		}

		private void Export_Executed(object sender, ExecutedRoutedEventArgs args)
		{
			var catapultVM = LayoutRoot.VM<CatapultVM>();
			catapultVM.ActiveViewModel = new ExportVM(catapultVM.Configuration.ExportConfiguration);
		}

		/// <summary>
		/// Routed through the dispatcher, so the shutdown runs on the UI thread whichever thread
		/// raises ViewCompleted.
		/// </summary>
		private void ShutdownApplication(object sender, EventArgs args)
			=> Application.Current.Dispatcher.Invoke(() => { Application.Current.Shutdown(); });

		private void Close_Executed(object sender, ExecutedRoutedEventArgs e)
			=> Application.Current.Shutdown();
	}
}
