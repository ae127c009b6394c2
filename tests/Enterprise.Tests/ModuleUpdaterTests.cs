using System.Diagnostics;
using System.IO;
using Xunit;

namespace Enterprise.Tests
{
    public class ModuleUpdaterTests
    {
        [Fact]
        public void UpdaterInstallsThePackageAndRestartsTheApp()
        {
            var folder = TestHelpers.NewTempDirectory();
            var msi = TestHelpers.BuildMsi(folder, "1.0.1", "update.txt");
            var appDir = Path.Combine(folder, "app");
            Directory.CreateDirectory(appDir);

            // the app is a script that records the arguments it was restarted with
            var app = Path.Combine(appDir, "app.sh");
            var restarted = Path.Combine(folder, "restarted.txt");
            File.WriteAllText(app, $"#!/bin/sh\necho \"$@\" > \"{restarted}\"\n");
            TestHelpers.Run("chmod", $"+x \"{app}\"");

            // the parent has exited by the time the updater looks (Mono cannot wait for a process it did not start)
            var parent = Process.Start(new ProcessStartInfo("true") { UseShellExecute = false });
            parent.WaitForExit();
            var updater = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "ModuleUpdater.exe");
            var result = TestHelpers.Run("mono", $"\"{updater}\" \"{msi}\" {parent.Id} \"{app}\" \"-minimized -restart\"",
                Path.Combine(TestHelpers.RepositoryRoot, "stubs"));

            Assert.Contains("STARTING INSTALLER", result.Output);
            Assert.Equal("installed by the package", File.ReadAllText(Path.Combine(appDir, "update.txt")));
            for (var i = 0; i < 50 && !File.Exists(restarted); i++)
                System.Threading.Thread.Sleep(100);
            Assert.Equal("-minimized -restart", File.ReadAllText(restarted).Trim());
            Assert.False(File.Exists(msi));
        }
    }
}
