using System;
using System.Diagnostics;
using System.IO;
using CoreLib.Diagnostics;
using SharedLib.Dispatcher;
using SharedLib.Dispatcher.Operations;
using Xunit;

namespace Enterprise.Tests
{
    public class CoreLibTests
    {
        static Process StartSleep(string directory)
        {
            return Process.Start(new ProcessStartInfo("sleep", "30") { UseShellExecute = false, WorkingDirectory = directory });
        }

        [Fact]
        public void ProcessMainModuleIsReadLocallyAndThroughADispatcher()
        {
            var directory = TestHelpers.NewTempDirectory();
            using (var child = StartSleep(directory))
            {
                var process = new CoreProcess(child, true);
                Assert.Equal(Process.GetCurrentProcess().Id, process.ParentId);
                Assert.Equal(directory, process.CurrentDirectory);
                var local = process.MainModule;
                Assert.Equal("sleep", Path.GetFileName(local.FileName));
                Assert.Equal("\"" + local.FileName + "\" 30", process.CommandLine);
                Assert.Equal(" 30", SharedLib.Tasks.CoreProcessExtensions.ToTask(process).StartInfo.Arguments);

                var (client, _) = DispatcherTests.DispatcherPair(null, null, new ProcessCommandParser());
                var remote = new RemoteCoreProcess(child);
                remote.Dispatcher = client;
                Assert.Equal(local.FileName, remote.MainModule.FileName);
                Assert.Equal(local.BaseAddress, remote.MainModule.BaseAddress);

                remote.Kill();
                Assert.True(child.WaitForExit(5000));
                Assert.Throws<ArgumentException>(() => CoreProcess.GetModuleInfo(child.Id, client));
            }
        }
    }
}
