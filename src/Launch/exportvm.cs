/*
 * Runs the DICOM export for the export screen through Actions.Exporter, copying from the folder
 * that holds the executing assembly to the configured target. Exporter progress feeds the
 * ApplyingVM, and the exporter's password events are forwarded so the view can prompt. The
 * ApplyingVM is created once per instance and holds the progress, state and cancellation source
 * that the view reads and updates.
 */
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using System.ComponentModel;

using Pririren.Catapult.Actions;
using Pririren.Catapult.Configuration;
using Pririren.Catapult.Encryption;
using Pririren.Client;
using Pririren.Catapult.Actions.Applying;
using Pririren.Diagnostics;
using System;
using Pririren.Misc;
using System.Windows;

namespace Pririren.Catapult.ViewModels
{
	/// <summary>
	/// Implements a Catapult Export ViewModel.
	/// </summary>
	public class ExportVM : IViewModel
	{
		private readonly TraceDelegate Trace;

		public ExportConfiguration Configuration => _configuration;
		public ApplyingVM ApplyingVM => _applyingVM;

		public event PropertyChangedEventHandler PropertyChanged;
		public event EventHandler<PasswordEventArgs> PasswordRequired;
		public event EventHandler<EventArgs> InvalidPassword;

		/// <summary>
		/// Initializes a new instance.
		/// </summary>
		/// <param name="configuration">The configuration element.</param>
		public ExportVM(ExportConfiguration configuration)
		{
			Trace = TraceManager.GetTraceDelegate(this);
			// A null configuration is rejected up front because ExportDicomAsync and the view read
			// Configuration without null checks.
			_configuration = configuration ?? throw new System.ArgumentNullException(nameof(configuration));
			_applyingVM = new ApplyingVM();
		}

		/// <summary>
		/// Exports the DICOM files in the application's folder to the Configuration.TargetFolder
		/// asynchronously.
		/// </summary>
		/// <returns>An awaitable Task.</returns>
		public async Task ExportDicomAsync()
		{
			try
			{
				var monitor = new ProgressMonitor("Exporting DICOM Files");
				// Progress updates are marshalled onto the UI dispatcher before being stored,
				// since the progress dialog binds to ApplyingVM; the value is converted to int.
				monitor.ProgressUpdate += (s, a) => Application.Current.Dispatcher.Invoke(() => ApplyingVM.Progress = (int)a.Progress);
				monitor.SetTotalSteps(1);

				var exporter = new Actions.Exporter();
				// The exporter's events are re-raised from this VM with the exporter kept as
				// sender; the same args instance is passed on, so a Password the view's handler
				// sets is visible to the exporter.
				exporter.PasswordRequired += (s, a) => PasswordRequired?.Invoke(s, a);
				exporter.InvalidPassword += (s, a) => InvalidPassword?.Invoke(s, a);
				// The token is read from the current CancellationSource at call time, so a source
				// the view replaced after an earlier cancel is the one used.
				await exporter.ExportAsync(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), this.Configuration, monitor, ApplyingVM.CancellationSource.Token);
			}
			catch (Exception ex)
			{
				// Failures are traced, then rethrown so the view can set the error state and show
				// the reason.
				TraceManager.Exception(Trace, ex, "Exception occurred while trying to export the DICOM files");
				throw ex;
			}
		}

		void IViewModel.OnPropertyChanged(object sender, PropertyChangedEventArgs args)
			=> PropertyChanged?.Invoke(sender, args);

		#region - Fields -

		private ExportConfiguration _configuration;
		private ApplyingVM _applyingVM;

		#endregion
	}
}
