/*
 * On Startup, creates a MainWindow, registers it as the application's main window and shows it.
 */
using System.Windows;

using Pririren.Diagnostics;

namespace Pririren.Catapult
{
	public partial class App : Application
	{
		private readonly TraceDelegate Trace;

		public App()
		{
			Trace = TraceManager.GetTraceDelegate(this);

			Startup += App_Startup;
		}

		private void App_Startup(object sender, StartupEventArgs args)
		{
			var window = new MainWindow();
			MainWindow = window;

			window.Show();
		}
	}
}
