/*
 * Checks that CatapultConfiguration.LoadConfiguration maps a full XML file onto its viewer and
 * export settings, and falls back to defaults when the file is malformed or absent. It also checks
 * that the configuration shipped beside the tests names a viewer. Each test writes into its own
 * temporary file, which Dispose removes afterwards.
 */
using System;
using System.IO;
using Pririren.Catapult.Configuration;
using Xunit;

namespace Pririren.Catapult.Tests
{
    public class ConfigurationTests : IDisposable
    {
        /// <summary>
        /// GetTempFileName creates an empty file, so the path exists before any test writes to it;
        /// xUnit builds a new instance per test, so each test gets its own file.
        /// </summary>
        private readonly string _path = Path.GetTempFileName();

        public void Dispose() => File.Delete(_path);

        [Fact]
        public void LoadConfigurationReadsBothConfigurations()
        {
            File.WriteAllText(_path, @"<?xml version=""1.0"" encoding=""utf-8""?>
<CatapultConfiguration>
	<ViewerConfiguration>
		<Path>Viewer\Viewer.exe</Path>
		<WorkingDirectory>Viewer</WorkingDirectory>
		<Arguments>DICOMDIR</Arguments>
		<DecryptDicomToTempStorage>true</DecryptDicomToTempStorage>
		<CacheCDRomDataLocally>true</CacheCDRomDataLocally>
		<CacheReserve>1048576</CacheReserve>
	</ViewerConfiguration>
	<ExportConfiguration>
		<CopyDicomOnly>false</CopyDicomOnly>
		<TargetFolder>C:\Export</TargetFolder>
		<ShowExtractedFilesWhenComplete>false</ShowExtractedFilesWhenComplete>
		<Overwrite>true</Overwrite>
	</ExportConfiguration>
</CatapultConfiguration>");

            var configuration = CatapultConfiguration.LoadConfiguration(_path);

            var viewer = configuration.ViewerConfiguration;
            // Comparing tuples checks every viewer setting in one assertion; CacheReserve is
            // compared as a long, hence 1048576L.
            Assert.Equal(("Viewer\\Viewer.exe", "Viewer", "DICOMDIR", true, true, 1048576L), (viewer.Path, viewer.WorkingDirectory, viewer.Arguments, viewer.DecryptDicomToTempStorage, viewer.CacheCDRomDataLocally, viewer.CacheReserve));
            var export = configuration.ExportConfiguration;
            Assert.Equal((false, "C:\\Export", false, true), (export.CopyDicomOnly, export.TargetFolder, export.ShowExtractedFilesWhenComplete, export.Overwrite));
        }

        [Fact]
        public void LoadConfigurationFallsBackToTheDefaults()
        {
            File.WriteAllText(_path, "<CatapultConfiguration><ViewerConfiguration>");

            // The truncated document and a path that does not exist must both give the defaults:
            // no viewer path, and CopyDicomOnly set to true.
            foreach (string path in new[] { _path, _path + ".missing" })
            {
                var configuration = CatapultConfiguration.LoadConfiguration(path);
                Assert.Null(configuration.ViewerConfiguration.Path);
                Assert.True(configuration.ExportConfiguration.CopyDicomOnly);
            }
        }

        [Fact]
        public void TheShippedConfigurationNamesTheViewer()
        {
            var configuration = CatapultConfiguration.LoadConfiguration(Path.Combine(AppContext.BaseDirectory, "Catapult/Catapult.config.xml"));

            Assert.False(string.IsNullOrEmpty(configuration.ViewerConfiguration.Path));
        }
    }
}
