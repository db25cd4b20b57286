/*
 * Copies a folder holding a DICOMDIR file, a DICOM tree and, optionally, everything else at its
 * root into a target folder, decrypting DICOM content when DICOMDIR starts with a fixed signature.
 * ExportAsync validates the target and sizes a sub-monitor. It then asks for a password through
 * PasswordRequired until TryDecryptionPassword accepts it, and passes that password down through
 * copyDirectory to copyFile. copyFile writes every file, advances progress and checks
 * cancellation. IsEncrypted and CanExportToPath are static checks usable without an instance.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Pririren.Catapult.Configuration;
using Pririren.Catapult.Encryption;
using Pririren.Data;
using Pririren.Diagnostics;
using Pririren.IO;
using Pririren.Misc;

namespace Pririren.Catapult.Actions
{
    public class Exporter
    {
        private readonly TraceDelegate Trace;
        public event EventHandler<PasswordEventArgs> PasswordRequired;
        public event EventHandler<EventArgs> InvalidPassword;

        /// <summary>
        /// Compares the first four bytes with a fixed signature, and any mismatch means not
        /// encrypted. It throws when file is null or missing. A file shorter than four bytes gets
        /// 0xFF for each missing byte, because ReadByte returns -1 at end of stream, so such a file
        /// never matches.
        /// </summary>
        public static bool IsEncrypted(string file)
        {
            if (file == null)
            {
                throw new ArgumentNullException(nameof(file));
            }
            if (!System.IO.File.Exists(file))
            {
                throw new InvalidOperationException($"Inputted File \"{file}\" Does Not Exist");
            }
            using (Stream fileStream = new FileStream(file, FileMode.Open, FileAccess.Read))
            {
                // Leading byte sequence of an encrypted file.
                byte[] encryptedId = { 0x30, 0x80, 0x06, 0x09 };

                // Byte sequence of the inputted fileStream
                byte[] byteId = { (byte)fileStream.ReadByte(), (byte)fileStream.ReadByte(), (byte)fileStream.ReadByte(), (byte)fileStream.ReadByte() };

                bool encrypted = true;
                for (int i = 0; i < byteId.Length; i++)
                {
                    if (byteId[i] != encryptedId[i])
                    {
                        encrypted = false;
                        break;
                    }
                }

                return encrypted;
            }
        }

        /// <summary>
        /// Source bytes are the whole source drive's capacity when the entry assembly runs from a
        /// CD-ROM. Otherwise they are 0, unless the target's free space is below the source drive's
        /// capacity, in which case the file sizes under the current directory are summed.
        /// cacheReserve is then added. Example: a 256 GB local source drive, a target with 500 GB
        /// free and cacheReserve of 1 GB give 0 + 1 GB ≤ 500 GB, so the result is true without
        /// reading any file.
        /// </summary>
        public static bool CanExportToPath(string path, long cacheReserve)
        {
            long sourceSize = 0;
            DriveInfo sourceDrive = new DriveInfo(Assembly.GetEntryAssembly().Location);
            DriveInfo targetDrive = new DriveInfo(path);

            if (sourceDrive.DriveType == DriveType.CDRom)
            {
                sourceSize = sourceDrive.TotalSize;
            }
            else if (targetDrive.AvailableFreeSpace < sourceDrive.TotalSize)
            {
                // "./" resolves against the process's current directory, not the assembly's
                // location.
                sourceSize = Directory.GetFiles("./", "*", SearchOption.AllDirectories).Sum(f => new FileInfo(f).Length);
            }

            sourceSize += cacheReserve;

            return sourceSize <= targetDrive.AvailableFreeSpace;
        }

        public Exporter()
        {
            Trace = TraceManager.GetTraceDelegate(this);
        }

        /// <summary>
        /// sourceRootPath must contain DICOMDIR, since IsEncrypted throws when it is missing, and a
        /// DICOM folder, which copyDirectory enumerates. Cancellation surfaces as
        /// OperationCanceledException, from either the password loop or any copy.
        /// </summary>
        public async Task ExportAsync(string sourceRootPath, ExportConfiguration configuration, ProgressMonitor monitor, CancellationToken token)
        {
            #region error
            if (sourceRootPath == null)
            {
                throw new ArgumentNullException(nameof(sourceRootPath));
            }
            if (configuration == null)
            {
                throw new ArgumentNullException(nameof(configuration));
            }
            if (monitor == null)
            {
                throw new ArgumentNullException(nameof(monitor));
            }
            // Without Overwrite, an existing target is accepted only when empty; a missing target
            // is created later by copyFile.
            if (!configuration.Overwrite && Directory.Exists(configuration.TargetFolder))
            {
                DirectoryInfo targetDirectoryInfo = new DirectoryInfo(configuration.TargetFolder);
                if (targetDirectoryInfo.EnumerateFileSystemInfos().Any())
                {
                    string message = $"\"{targetDirectoryInfo.Name}\" folder already contains files/folders";
                    Trace(System.Diagnostics.TraceLevel.Error, message);
                    throw new InvalidOperationException(message);
                }
            }
            #endregion error

            #region Monitoring
            // Copies report to a sub-monitor split from the caller's monitor, and its total is
            // meant to match the number of Increment calls.
            ProgressMonitor progress = monitor.FractureStep(monitor.Name);
            if (configuration.CopyDicomOnly)
            {
                // The +1 counts DICOMDIR, which lies outside the DICOM folder. Example: DICOM with
                // 2 subfolders and 10 files gives 12 + 1 = 13 steps, and copying makes 2 folder
                // increments, 10 file increments and 1 for DICOMDIR.
                progress.SetTotalSteps(new DirectoryInfo(Path.Combine(sourceRootPath, "DICOM")).EnumerateFileSystemInfos("*", SearchOption.AllDirectories).Count() + 1);
            }
            else
            {
                progress.SetTotalSteps(new DirectoryInfo(sourceRootPath).EnumerateFileSystemInfos("*", SearchOption.AllDirectories).Count());
            }
            #endregion Monitoring

            #region encryption
            PasswordEventArgs passArgs = new PasswordEventArgs();
            bool encrypted = IsEncrypted(Path.Combine(sourceRootPath, "DICOMDIR"));
            if (encrypted)
            {
                // Each pass raises PasswordRequired so a handler can fill passArgs.Password. The
                // token check lets a handler end the loop by cancelling. A rejected password
                // raises InvalidPassword before the next pass asks again.
                do
                {
                    PasswordRequired?.Invoke(this, passArgs);
                    token.ThrowIfCancellationRequested();
                    using (FileStream file = new FileStream(Path.Combine(sourceRootPath, "DICOMDIR"), FileMode.Open, FileAccess.Read))
                    {
                        if (file.TryDecryptionPassword(passArgs.Password))
                        {
                            break;
                        }
                        InvalidPassword?.Invoke(this, new EventArgs());
                    }
                }
                while (true);
            }
            #endregion encryption

            #region Copying
            // With Overwrite, the whole target tree is deleted first so no stale files remain
            // beside the copy.
            if (configuration.Overwrite && Directory.Exists(configuration.TargetFolder))
            {
                Directory.Delete(configuration.TargetFolder, true);
                Directory.CreateDirectory(configuration.TargetFolder);
            }

            // DICOMDIR and the DICOM tree are copied first and are the only entries given the
            // encrypted flag. The remaining root files and folders, filtered out by those two
            // names, are copied as they are.
            await copyFile(Path.Combine(sourceRootPath, "DICOMDIR"), Path.Combine(configuration.TargetFolder, "DICOMDIR"), encrypted, passArgs.Password, progress, token);
            await copyDirectory(Path.Combine(sourceRootPath, "DICOM"), Path.Combine(configuration.TargetFolder, "DICOM"), encrypted, passArgs.Password, progress, token);
            if (!configuration.CopyDicomOnly)
            {
                DirectoryInfo sourceDirectory = new DirectoryInfo(sourceRootPath);
                foreach (FileInfo file in sourceDirectory.GetFiles().Where(f => f.Name != "DICOMDIR"))
                {
                    await copyFile(Path.Combine(sourceRootPath, file.Name), Path.Combine(configuration.TargetFolder, file.Name), false, passArgs.Password, progress, token);
                }
                foreach (DirectoryInfo directory in sourceDirectory.GetDirectories().Where(d => d.Name != "DICOM"))
                {
                    await copyDirectory(Path.Combine(sourceRootPath, directory.Name), Path.Combine(configuration.TargetFolder, directory.Name), false, passArgs.Password, progress, token);
                }
            }
            #endregion Copying
        }

        /// <summary>
        /// Recurses into each subfolder before copying this folder's files, incrementing once per
        /// subfolder after its contents. Folders are created only by copyFile, so a subtree without
        /// any file produces no target folder.
        /// </summary>
        private async Task copyDirectory(string sourceDirectory, string targetDirectory, bool encrypted, string password, ProgressMonitor monitor, CancellationToken token)
        {
            DirectoryInfo dirInfo = new DirectoryInfo(sourceDirectory);
            foreach (DirectoryInfo subDir in dirInfo.GetDirectories())
            {
                await copyDirectory(Path.Combine(sourceDirectory, subDir.Name), Path.Combine(targetDirectory, subDir.Name), encrypted, password, monitor, token);
                monitor.Increment();
                token.ThrowIfCancellationRequested();
            }
            foreach (FileInfo file in dirInfo.GetFiles())
            {
                await copyFile(Path.Combine(sourceDirectory, file.Name), Path.Combine(targetDirectory, file.Name), encrypted, password, monitor, token);
            }
        }

        /// <summary>
        /// Creates the target's folder, then streams through a 16 KB buffer. FileMode.Create
        /// replaces an existing target. The monitor advances once per file, after the write, and
        /// then cancellation is checked.
        /// </summary>
        private async Task copyFile(string sourceFile, string targetFile, bool encrypted, string password, ProgressMonitor monitor, CancellationToken token)
        {
            #region directory
            Directory.CreateDirectory(new FileInfo(targetFile).DirectoryName);
            #endregion directory

            #region file copy
            using (Stream inputStream = new FileStream(sourceFile, FileMode.Open, FileAccess.Read, FileShare.Read))
            using (Stream outputStream = new FileStream(targetFile, FileMode.Create))
            {
                // encrypted DICOM files are decrypted while copying, all other files are copied as they are
                if (encrypted && (sourceFile.Contains("DICOM") || sourceFile.Contains("DICOMDIR")))
                {
                    // The "DICOM" test runs on the whole path string, so which files get decrypted
                    // depends on the encrypted argument; ExportAsync passes false for non-DICOM
                    // entries.
                    await inputStream.DecryptToAsync(outputStream, 16 * 1024, password, token);
                }
                else
                {
                    await inputStream.CopyToAsync(outputStream, 16 * 1024, token);
                }
            }

            #endregion file copy

            monitor.Increment();
            token.ThrowIfCancellationRequested();
        }
    }
}
