/*
 * Code-behind for the splash screen: declares its routed commands and opens the EULA document at
 * the SplashVM's path with the system's associated program.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Pririren.Client;
using Pririren.Diagnostics;
using Pririren.Catapult.ViewModels;
using Pririren.Catapult.Encryption;
using System.Security;

namespace Pririren.Catapult.Views
{
	/// <summary>
	/// Interaction logic for SplashView.xaml
	/// </summary>
	public partial class SplashView : UserControl
	{
		public static readonly RoutedCommand Splash = new RoutedCommand();
		public static readonly RoutedCommand Export = new RoutedCommand();
		public static readonly RoutedCommand View = new RoutedCommand();
		public static readonly RoutedCommand EULA = new RoutedCommand();

		public SplashView()
		{
			Trace = TraceManager.GetTraceDelegate(this);
			InitializeComponent();
		}

		private void EULA_Executed(object sender, ExecutedRoutedEventArgs args)
		{
			try
			{
				// UseShellExecute lets the operating system choose the program for the file, and
				// EnableRaisingEvents is required for Exited to fire.
				var process = new Process()
				{
					StartInfo = new ProcessStartInfo
					{
						FileName = LayoutRoot.VM<SplashVM>().EULAPath,
						UseShellExecute = true
					},
					EnableRaisingEvents = true
				};

				// Disposes the Process object once the launched program exits.
				process.Exited += (s, a) =>
				{
					process.Dispose();
				};

				process.Start();
			}
			catch (Exception ex)
			{
				// A launch failure is shown to the user and traced at Error level instead of
				// propagating.
				MessageBox.Show($"Failed to launch EULA. Reason: '{ex.Message}'");
				Trace(System.Diagnostics.TraceLevel.Error, ex.Message);
			}
		}

		#region - Fields -

		private readonly TraceDelegate Trace;

		#endregion
	}
}
