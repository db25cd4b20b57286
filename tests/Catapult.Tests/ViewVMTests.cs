/*
 * Runs ViewVM with /bin/sh as the viewer path and checks that it starts the process in the
 * configured working directory with the configured arguments. It also checks that ViewVM raises
 * ViewCompleted when the process ends.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Pririren.Catapult.Configuration;
using Pririren.Catapult.ViewModels;
using Xunit;

namespace Pririren.Catapult.Tests
{
    public class ViewVMTests : IDisposable
    {
        // ViewVM looks for the media beside Catapult's assembly, which is the tests' output.
        private readonly string _media = AppContext.BaseDirectory;
        private string WorkingDirectory => Path.Combine(_media, "ViewerWork");

        public void Dispose()
        {
            File.Delete(Path.Combine(_media, "DICOMDIR"));
            Directory.Delete(WorkingDirectory, true);
        }

        [Fact]
        public async Task ViewStartsTheViewerWithItsSettingsAndReportsItsExit()
        {
            File.WriteAllText(Path.Combine(_media, "DICOMDIR"), "DICM plain");
            Directory.CreateDirectory(WorkingDirectory);
            // With sh -c, the word after the command string becomes $0, so echo writes DICOMDIR
            // and a newline to viewed.txt. That file lands in the working directory, and the
            // relative ViewerWork must resolve under the media folder for the test to find it.
            var vm = new ViewVM(new ViewerConfiguration { Path = "/bin/sh", WorkingDirectory = "ViewerWork", Arguments = "-c \"echo $0 > viewed.txt\" DICOMDIR" });
            var completed = new TaskCompletionSource<bool>();
            vm.ViewCompleted += (s, a) => completed.TrySetResult(true);

            await vm.ExecuteViewerAsync();
            // WaitAsync throws TimeoutException if ViewCompleted is not raised within 30 seconds.
            await completed.Task.WaitAsync(TimeSpan.FromSeconds(30));

            Assert.Equal("DICOMDIR\n", File.ReadAllText(Path.Combine(WorkingDirectory, "viewed.txt")));
        }
    }
}
