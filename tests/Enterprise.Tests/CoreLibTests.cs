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
        /// <summary>Two dispatchers over a loopback connection; the server serves the given parsers.</summary>
        public static (MessageDispatcher Client, MessageDispatcher Server) DispatcherPair(params ICommandParser[] parsers)
        {
            var (clientConnection, serverConnection) = NetLibTests.ConnectedPair();
            var client = new MessageDispatcher { DefaultTimeout = 10000 };
            var server = new MessageDispatcher();
            server.Parsers.AddRange(parsers);
            client.AttachConnection(clientConnection);
            server.AttachConnection(serverConnection);
            clientConnection.Receive();
            serverConnection.Receive();
            return (client, server);
        }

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
                Assert.EndsWith("sleep 30", process.CommandLine);
                Assert.Equal(directory, process.CurrentDirectory);
                var local = process.MainModule;
                Assert.Equal("sleep", Path.GetFileName(local.FileName));

                var (client, _) = DispatcherPair(new ProcessCommandParser());
                var remote = new RemoteCoreProcess(child);
                // The library sets the dispatcher of the processes it hands out; its setter is internal.
                typeof(RemoteCoreProcess).GetProperty("Dispatcher").SetValue(remote, client);
                Assert.Equal(local.FileName, remote.MainModule.FileName);
                Assert.Equal(local.BaseAddress, remote.MainModule.BaseAddress);

                remote.Kill();
                Assert.True(child.WaitForExit(5000));
                Assert.Throws<ArgumentException>(() => CoreProcess.GetModuleInfo(child.Id, client));
            }
        }
    }
}
