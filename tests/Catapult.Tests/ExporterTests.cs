/*
 * Exercises Exporter against a medium built in a fresh temporary folder: four DICOM files,
 * optionally wrapped as CMS password-encrypted data, and one plain README. The tests check which
 * files reach the target and with what bytes, and the final progress. They also cover the password
 * retry and cancel flow through the PasswordRequired and InvalidPassword events, the overwrite
 * rule for a non-empty target, and the static IsEncrypted and CanExportToPath checks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Org.BouncyCastle.Cms;
using Pririren.Catapult.Actions;
using Pririren.Catapult.Configuration;
using Pririren.Misc;
using Xunit;

namespace Pririren.Catapult.Tests
{
    public class ExporterTests : IDisposable
    {
        private const string Password = "secret";

        // The media: DICOMDIR and a DICOM tree, which may be encrypted, and one plain file at the root.
        private static readonly string[] DicomFiles = { "DICOMDIR", "DICOM/IM0001", "DICOM/ST0001/IM0002", "DICOM/ST0001/IM0003" };

        /// <summary>
        /// Each test instance gets its own folder under the temporary path, so tests do not share
        /// files; Dispose deletes it recursively, with everything written below it.
        /// </summary>
        private readonly string _root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "CatapultTests", Guid.NewGuid().ToString())).FullName;
        private string Media => Path.Combine(_root, "media");
        private string Target => Path.Combine(_root, "target");

        public void Dispose() => Directory.Delete(_root, true);

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public async Task ExportCopiesTheDicomFilesAndTheOthersWhenAsked(bool copyDicomOnly)
        {
            makeMedia(false);
            var monitor = newMonitor();
            double progress = 0;
            monitor.ProgressUpdate += (s, a) => progress = a.Progress;

            await new Exporter().ExportAsync(Media, new ExportConfiguration { TargetFolder = Target, CopyDicomOnly = copyDicomOnly }, monitor, CancellationToken.None);

            foreach (string name in DicomFiles)
            {
                Assert.Equal(plain(name), File.ReadAllBytes(Path.Combine(Target, name)));
            }
            // README.TXT is not DICOM, so it must appear in the target exactly when CopyDicomOnly
            // is false.
            Assert.Equal(!copyDicomOnly, File.Exists(Path.Combine(Target, "README.TXT")));
            if (copyDicomOnly)
            {
                Assert.Equal(100, progress);
                // newMonitor sets one total step, so Progress is (100 × completed + step progress)
                // / 1. Incrementing after the export, as a caller would, must still give 100. That
                // holds only if the export has not counted that step itself; had it done so, this
                // would give 200 / 1 = 200.
                monitor.Increment();
                Assert.Equal(100, monitor.Progress);
            }
        }

        [Fact]
        public async Task EncryptedExportAsksAgainAfterAWrongPasswordAndDecrypts()
        {
            makeMedia(true);
            var exporter = new Exporter();
            // The first request gets a wrong password and the second the right one. A third
            // request would empty the queue and make Dequeue throw InvalidOperationException, so
            // the test also bounds how often the exporter asks.
            var answers = new Queue<string>(new[] { "wrong", Password });
            int invalid = 0;
            exporter.PasswordRequired += (s, a) => a.Password = answers.Dequeue();
            exporter.InvalidPassword += (s, a) => invalid++;

            await exporter.ExportAsync(Media, new ExportConfiguration { TargetFolder = Target }, newMonitor(), CancellationToken.None);

            Assert.Equal(1, invalid);
            foreach (string name in DicomFiles)
            {
                Assert.Equal(plain(name), File.ReadAllBytes(Path.Combine(Target, name)));
            }
        }

        [Fact]
        public async Task CancelingThePasswordEndsTheExport()
        {
            makeMedia(true);
            var source = new CancellationTokenSource();
            var exporter = new Exporter();
            // The handler leaves Password unset and cancels the token, and the export must answer
            // with an OperationCanceledException.
            exporter.PasswordRequired += (s, a) => source.Cancel();

            await Assert.ThrowsAsync<OperationCanceledException>(() => exporter.ExportAsync(Media, new ExportConfiguration { TargetFolder = Target }, newMonitor(), source.Token));
        }

        [Fact]
        public async Task ANonEmptyTargetIsReplacedOnlyWithOverwrite()
        {
            makeMedia(false);
            string old = Path.Combine(Target, "old.txt");
            Directory.CreateDirectory(Target);
            File.WriteAllText(old, "old");

            await Assert.ThrowsAsync<InvalidOperationException>(() => new Exporter().ExportAsync(Media, new ExportConfiguration { TargetFolder = Target }, newMonitor(), CancellationToken.None));
            // Without Overwrite the export must fail before touching the target, leaving the old
            // file as its only entry.
            Assert.Equal(new[] { old }, Directory.GetFileSystemEntries(Target));

            await new Exporter().ExportAsync(Media, new ExportConfiguration { TargetFolder = Target, Overwrite = true }, newMonitor(), CancellationToken.None);
            Assert.False(File.Exists(old));
            Assert.Equal(plain("DICOMDIR"), File.ReadAllBytes(Path.Combine(Target, "DICOMDIR")));
        }

        [Fact]
        public void IsEncryptedReadsTheLeadingBytes()
        {
            makeMedia(true);

            Assert.True(Exporter.IsEncrypted(Path.Combine(Media, "DICOMDIR")));
            Assert.False(Exporter.IsEncrypted(Path.Combine(Media, "README.TXT")));
            Assert.Throws<InvalidOperationException>(() => Exporter.IsEncrypted(Path.Combine(Media, "missing")));
        }

        [Fact]
        public void CanExportToPathRefusesAReserveLargerThanTheFreeSpace()
            => Assert.False(Exporter.CanExportToPath(Path.GetTempPath(), long.MaxValue / 2));

        // As ExportVM and ViewVM make it.
        private static ProgressMonitor newMonitor()
        {
            var monitor = new ProgressMonitor("Exporting DICOM Files");
            monitor.SetTotalSteps(1);
            return monitor;
        }

        /// <summary>
        /// Each file's content embeds its name, so a file copied to the wrong place fails the byte
        /// comparison.
        /// </summary>
        private static byte[] plain(string name) => Encoding.ASCII.GetBytes($"DICM content of {name}");

        private void makeMedia(bool encrypted)
        {
            foreach (string name in DicomFiles)
            {
                string path = Path.Combine(Media, name);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllBytes(path, encrypted ? encrypt(plain(name)) : plain(name));
            }
            File.WriteAllText(Path.Combine(Media, "README.TXT"), "not DICOM");
        }

        private static byte[] encrypt(byte[] content)
        {
            var generator = new CmsEnvelopedDataStreamGenerator();
            // A password recipient with AES-128-CBC is what StreamExtensions.openContent reads
            // back: a PasswordRecipientInformation whose key is a Pkcs5Scheme2Utf8PbeKey. The salt
            // and iteration count are fixed here, and the reader takes them from the recipient's
            // KeyDerivationAlgorithm.
            generator.AddPasswordRecipient(new Pkcs5Scheme2Utf8PbeKey(Password.ToCharArray(), new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 }, 1000), CmsEnvelopedGenerator.Aes128Cbc);
            var output = new MemoryStream();
            // Disposing the generator's stream writes the end of the CMS structure; calling
            // ToArray before that would return incomplete data.
            using (Stream input = generator.Open(output, CmsEnvelopedGenerator.Aes128Cbc))
            {
                input.Write(content, 0, content.Length);
            }
            return output.ToArray();
        }
    }
}
