using System;
using System.Collections.Concurrent;
using SharedLib.Commands;
using SharedLib.Dispatcher;
using SharedLib.Logging;
using SharedLib.Management;
using Xunit;

namespace Enterprise.Tests
{
    public class LoggingTasksTests
    {
        /// <summary>A log of the client program: it hands each message to its provider.</summary>
        class ClientLog : LogBase
        {
            public ClientLog(ILogProvider provider) { BaseLogProvider = provider; }

            protected override void AddLogMessage(ILogMessage message) { BaseLogProvider.AddMessage(message); }
        }

        /// <summary>The log service's side: takes the messages that come in.</summary>
        class LogService : CommandParserBase
        {
            public readonly BlockingCollection<ILogMessage> Received = new BlockingCollection<ILogMessage>();

            public override bool TryParse(IDispatcherCommand cmd)
            {
                if (cmd.Type != CommandType.LogManagement || !(cmd.ParamsArray[0] is LogManagement))
                    return false;
                cmd.Operation = new AddOperation(cmd, Received);
                return true;
            }

            class AddOperation : IOperationBase
            {
                readonly BlockingCollection<ILogMessage> received;

                public AddOperation(IDispatcherCommand cmd, BlockingCollection<ILogMessage> received) : base(cmd) { this.received = received; }

                public override void Execute()
                {
                    RaiseStarted();
                    received.Add((ILogMessage)Command.ParamsArray[1]);
                    RaiseCompleted();
                }
            }
        }

        [Fact]
        public void LogMessagesReachTheRemoteLog()
        {
            var service = new LogService();
            var (client, _) = DispatcherTests.DispatcherPair(null, null, service);
            var log = new ClientLog(new NTierLogProvider(client));

            log.AddError("copy failed", new InvalidOperationException("disk full"), LogCategories.Network);
            Assert.True(service.Received.TryTake(out var message, 10000));
            Assert.Equal("copy failed", message.Message);
            Assert.Equal(EventTypes.Error, message.Type);
            Assert.Equal(LogCategories.Network, message.Category);
            Assert.Equal(Environment.MachineName, message.Host);
            Assert.Equal(System.Windows.Forms.Application.ExecutablePath, message.Module.FileName);
            Assert.Equal("disk full", message.Exception.Message);
        }

        [Fact]
        public void VariablesExpandIntoTheEnvironment()
        {
            var name = "ENTERPRISE_" + Guid.NewGuid().ToString("N");
            var variable = new Variable { Name = " " + name + " ", Value = "%HOME%/games " };
            Assert.Equal("%" + name + "%", variable.FullName);
            Assert.Equal(Environment.GetEnvironmentVariable("HOME") + "/games", variable.ExpandedValue);

            variable.Set(true);
            Assert.Equal(variable.ExpandedValue, Environment.GetEnvironmentVariable(name));
            Assert.Equal("run %HOME%/games/x", Variable.GetVariableString("run %" + name + "%/x", new[] { variable }));
            Assert.Same(variable, Variable.FindVariable(new[] { variable }, name.ToLower()));

            variable.Reset();
            Assert.Null(Environment.GetEnvironmentVariable(name));
        }

        [Fact]
        public void ApplicationAndRegistryScriptTasksRun()
        {
            var folder = TestHelpers.NewTempDirectory();
            var application = new SharedLib.Tasks.Task
            {
                TaskType = SharedLib.Tasks.TaskType.Application,
                StartInfo = new CoreLib.Diagnostics.CoreProcessStartInfo { FileName = "touch", Arguments = "ran", WorkingDirectory = folder, WaitForTermination = true },
            };
            application.Execute(null);
            Assert.True(System.IO.File.Exists(System.IO.Path.Combine(folder, "ran")));
            new SharedLib.Tasks.Task { TaskType = SharedLib.Tasks.TaskType.Application, StartInfo = new CoreLib.Diagnostics.CoreProcessStartInfo { FileName = "true" } }.Execute(null);
            Assert.Equal(" -k netsvcs", SharedLib.Tasks.CoreProcessExtensions.StripProcessName(@"C:\Windows\system32\svchost.exe -k netsvcs", @"C:\Windows\system32\svchost.exe"));

            var key = @"Software\EnterpriseTests\Task" + Guid.NewGuid().ToString("N");
            var script = new SharedLib.Tasks.Task
            {
                TaskType = SharedLib.Tasks.TaskType.Script,
                ScriptType = SharedLib.Tasks.ScriptTypes.Registry,
                Data = "Windows Registry Editor Version 5.00\r\n\r\n[HKEY_CURRENT_USER\\" + key + "]\r\n\"Name\"=\"value\"\r\n",
                StartInfo = new CoreLib.Diagnostics.CoreProcessStartInfo(),
            };
            script.Execute(null);
            using (var written = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(key))
                Assert.Equal("value", written.GetValue("Name"));
            Microsoft.Win32.Registry.CurrentUser.DeleteSubKeyTree(key);
        }
    }
}
