using System;
using System.IO;
using Win32API;
using Win32API.Headers.Winternl.Enumerations;
using Win32API.Modules;
using Xunit;

namespace Enterprise.Tests
{
    public class Win32ApiTests
    {
        [Fact]
        public void MsiProductVersionIsRead()
        {
            var folder = TestHelpers.NewTempDirectory();
            var msi = TestHelpers.BuildMsi(folder, "2.5.17", "app.txt");

            Assert.True(Msi.TryGetVersionInfo(msi, out var version));
            Assert.Equal(new Version(2, 5, 17), version);

            Assert.False(Msi.TryGetVersionInfo(Path.Combine(folder, "missing.msi"), out version));
            Assert.Null(version);

            var notMsi = Path.Combine(folder, "not.msi");
            File.WriteAllText(notMsi, "not a package");
            Assert.False(Msi.TryGetVersionInfo(notMsi, out version));
            Assert.ThrowsAny<Exception>(() => Msi.TryGetVersionInfo(notMsi, out version, true));
        }

        [Fact]
        public void Win32Helpers()
        {
            // FSCTL_SET_SPARSE as winioctl.h defines it
            Assert.Equal(0x000900C4, Win32.CtlCode(DeviceType.FileSystem, 49, DeviceControlMethod.Buffered, DeviceControlAccess.Any));
            Assert.Equal(0x00010005, Win32.CsrMakeApiNumber(1, 5));
            Assert.Equal((IntPtr)8, Win32.KnownAceSidStartOffset);
            Assert.Throws<System.ComponentModel.Win32Exception>(() => Win32.ThrowLastWin32Exception());
        }
    }
}
