/*
 * Launches the configured viewer against the DICOM data beside the executing assembly.
 * ExecuteViewerAsync first checks whether DICOMDIR is encrypted and whether the program runs from
 * a CD-ROM. When the configuration asks for it, an Exporter copies the folder to a fixed temp
 * folder, relaying its password events and pushing progress into ApplyingVM on the UI dispatcher.
 * The viewer then starts from the chosen folder, and its exit deletes any temporary copy and
 * raises ViewCompleted. Cancelling ApplyingVM's token source stops the export and removes the
 * partial copy.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using Pririren.Catapult.Actions;
using Pririren.Catapult.Actions.Applying;
using Pririren.Catapult.Configuration;
using Pririren.Catapult.Encryption;
using Pririren.Client;
using Pririren.Diagnostics;
using Pririren.Misc;

namespace Pririren.Catapult.ViewModels
{
    public class ViewVM : IViewModel
    {
        #region variables
        private readonly TraceDelegate Trace;
        private ViewerConfiguration _configuration;
        private ApplyingVM _applyingVM;
        #endregion variables

        #region events
        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler<PasswordEventArgs> PasswordRequired;
        public event EventHandler<EventArgs> InvalidPassword;
        public event EventHandler<EventArgs> ViewCompleted;
        #endregion events
        #region properties

        public ViewerConfiguration Configuration
        {
            get { return _configuration; }
        }

        public ApplyingVM ApplyingVM
        {
            get { return _applyingVM; }
        }

        #endregion properties
        #region constructor
        /// <summary>
        /// Rejects a null configuration up front; the ApplyingVM created here, with its single
        /// token source, is the object a progress dialog can bind to.
        /// </summary>
        public ViewVM (ViewerConfiguration configuration)
        {
            Trace = TraceManager.GetTraceDelegate(this);
            _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
            _applyingVM = new ApplyingVM();
        }
        #endregion constructor

        #region methods

        #region direct methods
        /// <summary>
        /// Completes once the viewer has started, not when it exits; ViewCompleted reports the
        /// exit. Throws from IsEncrypted when no DICOMDIR lies beside the executing assembly.
        /// </summary>
        public async Task ExecuteViewerAsync()
        {
            string sourcePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            bool encrypted = Exporter.IsEncrypted(Path.Combine(sourcePath, "DICOMDIR"));
            // The drive check reads the entry assembly's location, not sourcePath.
            bool cdDrive = new DriveInfo(Assembly.GetEntryAssembly().Location).DriveType == DriveType.CDRom;
            if ((Configuration.CacheCDRomDataLocally && cdDrive) || (Configuration.DecryptDicomToTempStorage && encrypted) )
            {
                // The folder name is fixed and the export runs without Overwrite, so non-empty
                // content left here makes ExportAsync throw InvalidOperationException, which the
                // general catch traces and rethrows.
                string tmpDir = Path.Combine(Path.GetTempPath(), "CatapultViewVM");
                try
                {
                    ProgressMonitor monitor = new ProgressMonitor("Exporting DICOM Files");
                    monitor.ProgressUpdate += (s, a) =>
                    {
                        // The property is set on the UI dispatcher whatever thread reports
                        // progress, and Invoke waits until it has been applied.
                        Application.Current.Dispatcher.Invoke(() => ApplyingVM.Progress = (int)a.Progress);
                    };
                    // ExportAsync fractures its own sub-monitor from this single step.
                    monitor.SetTotalSteps(1);
                    Exporter exporter = new Exporter();
                    // Re-raised from this object so a UI handler can show the password dialog; the
                    // sender stays the exporter, and args is the same PasswordEventArgs the
                    // exporter reads back.
                    exporter.PasswordRequired += (s, a) => PasswordRequired?.Invoke(s, a);
                    exporter.InvalidPassword += (s, a) => InvalidPassword?.Invoke(s, a);
                    ExportConfiguration config = new ExportConfiguration()
                    {
                        CopyDicomOnly = false,
                        TargetFolder = tmpDir,
                        ShowExtractedFilesWhenComplete = false,
                        Overwrite = false
                    };
                    await exporter.ExportAsync(sourcePath, config, monitor, ApplyingVM.CancellationSource.Token);
                }
                catch (OperationCanceledException ocex)
                {
                    // The partial copy is removed on cancellation so a later run does not hit a
                    // non-empty temp folder.
                    if (Directory.Exists(tmpDir))
                    {
                        Directory.Delete(tmpDir, true);
                    }
                    throw ocex;
                }
                catch (Exception ex)
                {
                    TraceManager.Exception(Trace, ex, "Exception occurred while trying to export the DICOM files");
                    throw ex;
                }
                // From here on the viewer runs against the temporary copy.
                sourcePath = tmpDir;
            }
            Process appProcess = new Process()
            {
                StartInfo =
                {
                    WorkingDirectory = string.IsNullOrWhiteSpace(Configuration.WorkingDirectory) ? sourcePath : Path.Combine(sourcePath, Configuration.WorkingDirectory),
                    FileName = Path.Combine(sourcePath, Configuration.Path),
                    Arguments = Configuration.Arguments ?? string.Empty
                },
                EnableRaisingEvents = true
            };
            appProcess.Exited += (sender, args) =>
            {
                // The condition is rechecked against the current Configuration, using cdDrive and
                // encrypted as captured at start; only then is sourcePath, the temp copy, deleted.
                // Deletion failures, such as files still locked, are traced and ignored.
                if ((Configuration.CacheCDRomDataLocally && cdDrive) || (Configuration.DecryptDicomToTempStorage && encrypted))
                {
                    try
                    {
                        Directory.Delete(sourcePath, true);
                    }
                    catch (Exception ex)
                    {
                        TraceManager.Exception(Trace, ex, "Exception occurred while trying to delete the temporary DICOM files");
                    }
                }
                // With no SynchronizingObject, Exited runs on a thread-pool thread, so
                // ViewCompleted handlers that touch the UI must marshal to the dispatcher.
                ViewCompleted?.Invoke(this, new EventArgs());
            };
            appProcess.Start();
        }
        void IViewModel.OnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            PropertyChanged?.Invoke(sender, args);
        }
        #endregion direct methods

        #endregion methods
    }
}
