/*
 * Hosts the export screen. A Browse command writes the chosen folder into the ExportVM's
 * configuration. An Export command runs ExportVM.ExportDicomAsync behind a non-modal progress
 * dialog bound to the VM's ApplyingVM. While the export runs, password requests raised by the VM
 * open a PasswordDialog here. An earlier invalid-password notice sets a flag so the next prompt
 * can show that the last attempt was rejected.
 */
using System;
using System.IO;
using System.Threading;
using System.Diagnostics;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Pririren.Diagnostics;
using Pririren.Client;
using Pririren.Catapult.ViewModels;
using Pririren.Catapult.Configuration;
using Pririren.Catapult.Encryption;

namespace Pririren.Catapult.Views
{
	public partial class ExportView : UserControl
	{
		public static readonly RoutedCommand Browse = new RoutedCommand();
		public static readonly RoutedCommand Export = new RoutedCommand();

		/// <summary>
		/// Raised when the Export has been completed.
		/// </summary>
		public event EventHandler<EventArgs> ExportCompleted;

		/// <summary>
		/// Initializes a new instance.
		/// </summary>
		public ExportView()
		{
			InitializeComponent();
			// Subscribes to the password events whenever the new DataContext carries an ExportVM,
			// since ExportDicomAsync raises them during the export and the view must answer them.
			DataContextChanged += (sender, args) =>
			{
				if (LayoutRoot.VM<ExportVM>() != null)
				{
					LayoutRoot.VM<ExportVM>().PasswordRequired += handlePasswordRequired;
					LayoutRoot.VM<ExportVM>().InvalidPassword += onInvalidPassword;
				}
			};
		}

		private void Browse_Executed(object sender, ExecutedRoutedEventArgs args)
		{
			// The dialog opens at the currently configured target folder, and the configuration
			// changes only when the user confirms with OK.
			var dialog = new System.Windows.Forms.FolderBrowserDialog()
			{
				Description = "Select Export Target Directory",
				SelectedPath = LayoutRoot.VM<ExportVM>().Configuration.TargetFolder
			};

			if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
				LayoutRoot.VM<ExportVM>().Configuration.TargetFolder = dialog.SelectedPath;
		}

		private void Export_CanExecute(object sender, CanExecuteRoutedEventArgs args)
		{
			// Export stays disabled while an export is in progress; if no ExportVM is available
			// the null-conditional comparison is false and the command stays enabled.
			if (LayoutRoot.VM<ExportVM>()?.ApplyingVM.State == Actions.Applying.ApplyingState.Applying)
				args.CanExecute = false;
			else args.CanExecute = true;
		}
		private async void Export_Executed(object sender, ExecutedRoutedEventArgs args)
		{
			var vm = LayoutRoot.VM<ExportVM>();
			// The folder is checked before any state changes, so a bad path leaves the ApplyingVM
			// state untouched and no progress dialog appears.
			if (!Directory.Exists(vm.Configuration.TargetFolder))
			{
				MessageBox.Show("'Target' Folder does not exist.\nPlease input an existing folder before continuing", "Catapult - ERROR", MessageBoxButton.OK, MessageBoxImage.Error);
				return;
			}

			var dialog = new Actions.Applying.ProgressDialog(vm.ApplyingVM)
			{
				Owner = Application.Current.MainWindow,
				WindowState = WindowState.Normal,
				Topmost = true
			};

			try
			{
				// State moves to Applying before the dialog opens, which also disables Export
				// through Export_CanExecute until a final state is set below.
				vm.ApplyingVM.State = Actions.Applying.ApplyingState.Applying;
				vm.ApplyingVM.Message = "Exporting";

				// Show rather than ShowDialog, so this handler goes on to await the export while
				// the dialog stays up; the finally block closes it on every outcome.
				dialog.Show();
				await vm.ExportDicomAsync();

				// Explorer opens only after a successful export and only when configured; the path
				// is quoted so folders containing spaces open correctly.
				if (vm.Configuration.ShowExtractedFilesWhenComplete)
					Process.Start("explorer.exe", $"\"{vm.Configuration.TargetFolder}\"");

				vm.ApplyingVM.State = Actions.Applying.ApplyingState.Done;
				ExportCompleted?.Invoke(this, new EventArgs());
			}
			catch (OperationCanceledException)
			{
				vm.ApplyingVM.State = Actions.Applying.ApplyingState.Canceled;
				MessageBox.Show("Export Canceled", "Catapult - Canceled", MessageBoxButton.OK, MessageBoxImage.Exclamation);

				// NOTE: Need to create a new token source, as the old one can't be used anymore.
				vm.ApplyingVM.CancellationSource = new CancellationTokenSource();
			}
			catch (Exception ex)
			{
				vm.ApplyingVM.State = Actions.Applying.ApplyingState.Error;
				MessageBox.Show($"Unable to Export to Target Folder\nReason: {ex.Message}", "Catapult - ERROR", MessageBoxButton.OK, MessageBoxImage.Error);
			}
			finally
			{
				dialog.Close();
			}
		}

		private void handlePasswordRequired(object sender, PasswordEventArgs args)
		{
			try
			{
				var dialog = new PasswordDialog()
				{
					Owner = Application.Current.MainWindow,
					WindowState = WindowState.Normal,
					Topmost = true,
					InvalidPassword = _lastPasswordInvalid
				};

				// ShowDialog returns a nullable bool, so only an explicit true counts as
				// confirmation; any other close cancels the source whose token the running export
				// was given.
				if (dialog.ShowDialog() == true)
					args.Password = dialog.Password;
				else
					LayoutRoot.VM<ExportVM>().ApplyingVM.CancellationSource.Cancel();
			}
			finally
			{
				// Cleared after every prompt, so the invalid-password hint appears only on the
				// prompt that directly follows an InvalidPassword event.
				_lastPasswordInvalid = false;
			}
		}

		private void onInvalidPassword(object sender, EventArgs e)
			=> _lastPasswordInvalid = true;

		#region - Fields -

		private bool _lastPasswordInvalid = false;

		#endregion
	}
}
