using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Windows.Forms;
using CoreLib.Tools;
using Microsoft.Win32;
using SharedLib.Commands;
using SharedLib.Configuration;
using SharedLib.Dispatcher;
using SharedLib.Dispatcher.Operations;
using Xunit;

namespace Enterprise.Tests
{
    public class OperationsTests
    {
        /// <summary>Creates the operation on a command the way a parser does, and collects the states and updates it raises.</summary>
        static (T Operation, BlockingCollection<(OperationState State, object Data)> States) Create<T>(params object[] parameters) where T : IOperationBase
        {
            var command = new Command(new MessageDispatcher()) { Params = parameters };
            var operation = (T)Activator.CreateInstance(typeof(T), command);
            command.Operation = operation;
            var states = new BlockingCollection<(OperationState, object)>();
            operation.StateChange += (sender, state, data) => states.Add((state, data));
            operation.OperationUpdate += (sender, data) => states.Add((OperationState.Result, data));
            return (operation, states);
        }

        static object Run<T>(params object[] parameters) where T : IOperationBase
        {
            var (operation, states) = Create<T>(parameters);
            operation.Execute();
            Assert.Equal(OperationState.Begin, states.Take().State);
            var (state, data) = states.Take();
            Assert.Equal(OperationState.Completed, state);
            return ((object[])data).FirstOrDefault();
        }

        [Fact]
        public void OperationsAnswerWithThisMachinesData()
        {
            Assert.Null(Run<EmptyOperation>());
            Assert.Equal(Environment.MachineName, Run<GetComputerNameOperation>());

            var mac = (string)Run<GetMacAddressOperation>();
            var addresses = NetworkInterface.GetAllNetworkInterfaces().Select(nic => nic.GetPhysicalAddress().ToString());
            Assert.True(mac == string.Empty || addresses.Contains(mac));

            var os = (OperatingSystemInfo)Run<GetOsInfoOperation>();
            Assert.Equal(Environment.OSVersion.Version, os.Version);
            if (File.Exists("/etc/os-release"))
                Assert.Contains(os.Name, File.ReadAllText("/etc/os-release"));

            var module = (ApplicationModule)Run<GetApplicationModule>();
            Assert.Equal(Application.ExecutablePath, module.FileName);
            Assert.Equal(SharedLib.ModuleEnum.Unknown, module.ModuleType);
        }

        [Fact]
        public void RegistryStringIsImported()
        {
            var key = @"Software\EnterpriseTests" + Guid.NewGuid().ToString("N");
            var text = $@"Windows Registry Editor Version 5.00

[HKEY_CURRENT_USER\{key}]
@=""default""
""Path""=""C:\\Games\\\""x\""""
""Count""=dword:0000002a
""Big""=hex(b):01,00,00,00,00,00,00,00
""Expand""=hex(2):25,00,54,00,25,00,00,00
""Multi""=hex(7):61,00,00,00,62,00,00,00,00,00
""Bytes""=hex:01,02,\
  03
""Gone""=""soon""
""Gone""=-

[HKEY_CURRENT_USER\{key}\Old]
""x""=""y""

[-HKEY_CURRENT_USER\{key}\Old]
";
            Run<InstallRegistryString>(0, text);
            using (var written = Registry.CurrentUser.OpenSubKey(key))
            {
                Assert.Equal("default", written.GetValue(""));
                Assert.Equal(@"C:\Games\""x""", written.GetValue("Path"));
                Assert.Equal(42, written.GetValue("Count"));
                Assert.Equal(1L, written.GetValue("Big"));
                Assert.Equal("%T%", written.GetValue("Expand", null, RegistryValueOptions.DoNotExpandEnvironmentNames));
                Assert.Equal(new[] { "a", "b" }, written.GetValue("Multi"));
                Assert.Equal(new byte[] { 1, 2, 3 }, written.GetValue("Bytes"));
                Assert.Null(written.GetValue("Gone"));
                Assert.Empty(written.GetSubKeyNames());
            }
            Registry.CurrentUser.DeleteSubKeyTree(key);

            var (operation, states) = Create<InstallRegistryString>(0, "not a registry file");
            operation.Execute();
            Assert.Equal(OperationState.Begin, states.Take().State);
            var (state, data) = states.Take();
            Assert.Equal(OperationState.Failed, state);
            Assert.IsType<FormatException>(((object[])data)[0]);
        }

        static Process xvfb;

        [Fact]
        public void ScreenImageComesBackAsJpeg()
        {
            if (Environment.GetEnvironmentVariable("DISPLAY") == null)
            {
                // Xvfb picks a free display and names it when ready; it is killed when this process closes its input.
                xvfb = Process.Start(new ProcessStartInfo("sh", "-c 'Xvfb -displayfd 1 -screen 0 640x480x24 & read x; kill $!; wait'")
                    { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true });
                Environment.SetEnvironmentVariable("DISPLAY", ":" + xvfb.StandardOutput.ReadLine());
            }
            var form = new Form { BackColor = Color.Red, FormBorderStyle = FormBorderStyle.None, StartPosition = FormStartPosition.Manual, Bounds = new Rectangle(0, 0, 200, 200) };
            form.Show();
            for (var i = 0; i < 10; i++, System.Threading.Thread.Sleep(50))
                Application.DoEvents();
            var (operation, states) = Create<GetScreenImage>(0);
            operation.Execute();
            Assert.Equal(OperationState.Begin, states.Take().State);

            operation.Update(0);
            var full = Image.FromStream(new MemoryStream((byte[])((object[])states.Take().Data)[0]));
            Assert.Equal(Screen.PrimaryScreen.Bounds.Size, full.Size);
            Assert.Equal(System.Drawing.Imaging.ImageFormat.Jpeg.Guid, full.RawFormat.Guid);
            var pixel = ((Bitmap)full).GetPixel(100, 100);
            Assert.True(pixel.R > 200 && pixel.G < 60 && pixel.B < 60, pixel.ToString());
            form.Close();

            operation.Update(1, full.Width / 4, full.Height / 2, 50);
            var small = Image.FromStream(new MemoryStream((byte[])((object[])states.Take().Data)[0]));
            Assert.Equal(new Size(full.Width / 4, full.Height / 4), small.Size);
            operation.Update(1, full.Width / 4);
            Assert.Equal(small.Size, Image.FromStream(new MemoryStream((byte[])((object[])states.Take().Data)[0])).Size);
            operation.Update(1, 0, full.Height / 4);
            Assert.Equal(small.Size, Image.FromStream(new MemoryStream((byte[])((object[])states.Take().Data)[0])).Size);
            operation.Release();
        }
    }
}
