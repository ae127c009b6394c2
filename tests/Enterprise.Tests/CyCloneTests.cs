using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using CoreLib;
using CyClone;
using CyClone.Core;
using CyClone.Drivers;
using CyClone.Security;
using CyClone.Streams;
using RawDisk;
using SharedLib.Dispatcher;
using Win32API.Headers.Winbase;
using Xunit;

namespace Enterprise.Tests
{
    public class CyCloneTests
    {
        internal static byte[] Bytes(int length, int seed)
        {
            var data = new byte[length];
            new Random(seed).NextBytes(data);
            return data;
        }

        [Fact]
        public void LocalFileSystem()
        {
            var root = TestHelpers.NewTempDirectory();
            var deep = Path.Combine(root, "x", "y");
            cyDirectory.Create(deep);
            Assert.True(cyDirectory.Exists(deep));

            var path = Path.Combine(root, "a.txt");
            var info = new cyFileInfo(path, false);
            using (var stream = info.Create())
                stream.Write(new byte[] { 1, 2, 3 }, 0, 3);
            Assert.True(info.GetFileInfo());
            Assert.Equal(3, info.Length);
            using (var stream = cyFile.Open(path, FileMode.Open, FileAccess.Read, FileShare.Read, 4096, FileOptions.None))
                Assert.Equal(new[] { 1, 2, 3, -1 }, new[] { stream.ReadByte(), stream.ReadByte(), stream.ReadByte(), stream.ReadByte() });

            var time = new DateTime(2001, 2, 3, 4, 5, 6, 700);
            info.LastWriteTime = time;
            info.LastAccessTime = time;
            info.Attributes |= FileAttributes.ReadOnly;
            info.SetFileInfo();
            var read = new cyFileInfo(path);
            Assert.Equal(time, read.LastWriteTime);
            Assert.Equal(time, read.LastAccessTime);
            Assert.True(read.IsReadOnly && read.IsFile && cyFile.IsPathDirectory(root));

            var moved = Path.Combine(deep, "b.txt");
            read.MoveTo(moved);
            Assert.False(cyFile.Exists(path));
            new cyFileInfo(moved).Delete();
            Assert.False(cyFile.Exists(moved));

            var names = new List<string>();
            using (var context = new cyDirectoryInfo(root).GetEnumerationContext())
                for (var entry = context.FindFirstInfo(); entry != null; entry = context.FindNextInfo())
                    names.Add(entry.Name);
            Assert.Equal(new[] { ".", "..", "x" }, names.OrderBy(n => n, StringComparer.Ordinal));
            using (var context = new cyDirectoryInfo(root).GetEnumerationContext("*.none"))
                Assert.Null(context.FindFirstInfo());

            var drive = new cyDirectoryInfo(root).GetRootInfo();
            Assert.True(drive.IsReady && drive.TotalSize >= drive.AvailableFreeSpace && drive.AvailableFreeSpace > 0 && drive.ClusterSize > 0);
            Assert.Contains(cyDrive.GetDrives(), d => d.Name == drive.Name);
            Assert.True(new cyDirectoryInfo(drive.Name).IsRoot && !new cyDirectoryInfo(root).IsRoot);
            Environment.SetEnvironmentVariable("CYCLONE_SHARE", root.Substring(1).Replace('/', '\\'));
            var share = new cyDriveInfo(@"\\%CYCLONE_SHARE%");
            Assert.True(share.DriveType == DriveType.Network && share.TotalSize == drive.TotalSize && share.ClusterSize > 0);

            var junction = Path.Combine(root, "j");
            cyDirectory.JunctionCreate(junction, Path.Combine(root, "x"), false);
            Assert.True(cyDirectory.JunctionExists(junction));
            Assert.False(cyDirectory.JunctionExists(deep));
            Assert.True(Directory.Exists(Path.Combine(junction, "y")));
            cyDirectory.JunctionDelete(junction);
            Assert.False(Directory.Exists(junction));
            Assert.True(Directory.Exists(deep));

            cyDirectory.RemoveDirectory(root, true);
            Assert.False(Directory.Exists(root));
        }

        [Fact]
        public void FileSystemErrorsCarryTheWin32Code()
        {
            var root = TestHelpers.NewTempDirectory();
            var missing = Path.Combine(root, "missing");
            var file = Path.Combine(root, "f");
            File.WriteAllText(file, "f");
            Func<Action, int> code = action => Assert.Throws<Win32Exception>(action).NativeErrorCode;

            Assert.False(new cyFileInfo(missing).Exists);
            Assert.False(new cyDirectoryInfo(file).Exists);
            Assert.Equal(2, code(() => cyFile.Open(missing, FileMode.Open, FileAccess.Read, FileShare.Read, 4096, FileOptions.None)));
            Assert.Equal(80, code(() => cyFile.Open(file, FileMode.CreateNew, FileAccess.Write, FileShare.None, 4096, FileOptions.None)));
            Assert.Equal(2, code(() => cyFile.Delete(missing)));
            File.WriteAllText(root + "/g", "g");
            Assert.Equal(183, code(() => cyFile.MoveFile(file, root + "/g", 0)));
            Assert.Throws<IOException>(() => cyDirectory.RemoveDirectory(root, false));
            Assert.Throws<DirectoryNotFoundException>(() => cyDirectory.RemoveDirectory(missing));
            Assert.Throws<IOException>(() => cyDirectory.JunctionCreate(root, file, true));
        }

        [Fact]
        public void PathHelpersFollowWindowsRules()
        {
            Assert.Equal(@"UNC\srv\share\f", cyPath.ToUNCFileName(@"\\srv\share\f"));
            Assert.Equal(@"\\srv\share\f", cyPath.ToNormalName(@"UNC\srv\share\f"));
            Assert.True(cyPath.IsNormalUNCPath(@"\\srv\share") && cyPath.IsWindowsUncPath(@"UNC\srv"));
            Assert.True(cyPath.IsUncPath(@"\\srv\share\f") && cyPath.IsUncPath(@"\\?\UNC\srv\share"));
            Assert.False(cyPath.IsUncPath(@"\\?\C:\x") || cyPath.IsUncPath("/tmp"));
            Assert.True(cyPath.IsUncShare(@"\\srv\share"));
            Assert.False(cyPath.IsUncShare(@"\\srv") || cyPath.IsUncShare(@"\\srv\share\f"));
            Assert.True(cyPath.IsRootPath(@"C:\") && cyPath.IsRootPath("/") && cyPath.IsRootPath(@"\\srv\share\"));
            Assert.False(cyPath.IsRootPath(@"C:\x") || cyPath.IsRootPath(@"\\srv\share\f"));
            Assert.True(cyPath.PathEquals(@"c:\Dir", @"C:\dir\") && cyPath.IsValidDriveLetter(@"c:\"));
            Assert.Equal(Path.Combine("/dest", "sub"), cyPath.GetDestinationPath("/dest", "/sub"));
            Assert.Equal(Path.Combine("/dest", "sub", "x"), cyPath.GetDestinationPath("/dest", "//sub/x"));
            Assert.Equal("//server/share/", cyPath.GetUpperPath("//server/share/dir"));
            Assert.True(HandleManager.IsSystemPath(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "x")));
        }

        [Fact]
        public void StreamsWriterFansOutToEveryStream()
        {
            var data = Bytes(1000, 1);
            var outputs = new[] { new MemoryStream(), new MemoryStream(), new MemoryStream() };
            var writer = new cyStreamsWriter();
            foreach (var output in outputs)
                writer.Add(output);
            writer.Write(data, 0, 600);
            writer.Write(data, 600, 400);
            Assert.Equal(3 * 400, writer.LastWriteAmount);
            Assert.All(outputs, output => Assert.Equal(data, output.ToArray()));

            var closed = new MemoryStream();
            closed.Close();
            writer.Add(closed);
            writer.Seek(100, SeekOrigin.Begin);
            writer.SetLength(500);
            Assert.Contains(closed, writer.FailedStreams.Keys);
            Assert.All(outputs, output => Assert.Equal(100, output.Position));
            Assert.All(outputs, output => Assert.Equal(500, output.Length));
        }

        [Fact]
        public void CachedStreamReadsAndWritesBackAsAPlainStream()
        {
            var data = Bytes(50000, 2);
            var plain = new MemoryStream();
            plain.Write(data, 0, data.Length);
            var backing = new MemoryStream();
            backing.Write(data, 0, data.Length);
            var cached = new CachedStream(backing, 64 * 1024, 8192, 4096);

            var read = new byte[data.Length];
            int total = 0, count;
            while ((count = cached.Read(read, total, Math.Min(700, read.Length - total))) > 0)
                total += count;
            Assert.Equal(data, read);

            var patches = new[] { (100L, 500), (600L, 300), (5000L, 20000), (30000L, 800), (50000L, 1000) };
            foreach (var (position, length) in patches)
            {
                var patch = Bytes(length, (int)position);
                cached.Seek(position, SeekOrigin.Begin);
                cached.Write(patch, 0, length);
                plain.Seek(position, SeekOrigin.Begin);
                plain.Write(patch, 0, length);
                Assert.Equal(plain.Position, cached.Position);
            }
            cached.Seek(0, SeekOrigin.Begin);
            read = new byte[plain.Length];
            for (total = 0; (count = cached.Read(read, total, Math.Min(3000, read.Length - total))) > 0;)
                total += count;
            Assert.Equal(plain.ToArray(), read);
            cached.Flush();
            Assert.Equal(plain.ToArray(), backing.ToArray());

            cached.Seek(0, SeekOrigin.End);
            cached.Write(data, 0, 100);
            Assert.Equal(plain.Length + 100, cached.Seek(0, SeekOrigin.End));
            Assert.Equal(plain.Length + 90, cached.Seek(-10, SeekOrigin.Current));
            cached.Close();
            cached.Dispose();
        }

        [Fact]
        public void StreamHashesAndHashTables()
        {
            var root = TestHelpers.NewTempDirectory();
            var data = Bytes(10000, 3);
            File.WriteAllBytes(root + "/a", data);
            data[5000] ^= 1;
            File.WriteAllBytes(root + "/b", data);
            using (var a = File.OpenRead(root + "/a"))
            using (var b = File.OpenRead(root + "/b"))
            using (var md5 = MD5.Create())
            {
                Assert.Equal(md5.ComputeHash(File.ReadAllBytes(root + "/a")).ToHex(true), a.GetMD5Hash());
                Assert.Equal(md5.ComputeHash(data, 100, 500).ToHex(true), b.GetMD5Hash(100, 500));
                foreach (var type in new[] { HashType.Adler32, HashType.CRC32, HashType.MD5_0 })
                {
                    var table = a.GetHashTable(4096, type);
                    Assert.Equal(new[] { 0L, 4096, 8192 }, table.Keys);
                    Assert.Equal(new[] { 4096L }, table.CompareHashTable(b.GetHashTable(4096, type)).Keys);
                    Assert.Empty(table.CompareHashTable(a.GetHashTable(4096, type)));
                }
                Assert.Throws<NotSupportedException>(() => a.GetHashTable(4096, HashType.None));
            }
        }

        [Fact]
        public void SharesGrantAndDenyAsConfigured()
        {
            var root = TestHelpers.NewTempDirectory();
            var reader = new MessageDispatcher();
            var other = new MessageDispatcher();
            var readers = new cyAccessList { Access = FileAccess.Read };
            readers.Add(reader);
            var shares = new cySharesList();
            var verified = new ManualResetEventSlim();
            shares.OnVerifyAccess += (sender, e) => { if (!e.Sucess) verified.Set(); };
            shares.Add(root, readers);

            shares.VerifyAccess(Path.Combine(root, "a", "f"), FileAccess.Read, reader);
            shares.VerifyAccess(root + "/a/../f", FileAccess.Read, reader);
            Action<Action> denied = action =>
                Assert.Equal(5, ((Win32Exception)Assert.Throws<UnauthorizedAccessException>(action).InnerException).NativeErrorCode);
            denied(() => shares.VerifyAccess(root + "/f", FileAccess.Write, reader));
            denied(() => shares.VerifyAccess(root + "/f", FileAccess.Read, reader, FileMode.Create));
            denied(() => shares.VerifyAccess(root + "/f", FileAccess.Read, other));
            denied(() => shares.VerifyAccess(root + "/../f", FileAccess.Read, reader));
            denied(() => shares.VerifyAccess(root + "x/f", FileAccess.Read, reader));
            Assert.True(verified.Wait(5000));

            var anyone = shares.Add("*", new cyAccessList { AllowAny = true, Access = FileAccess.ReadWrite });
            shares.VerifyAccess("/elsewhere/f", FileAccess.Write, other);
            Assert.True(shares.IsPathPresent("*") && shares.GetShareId("*") == anyone);
            shares.Remove("*");
            denied(() => shares.VerifyAccess("/elsewhere/f", FileAccess.Write, other));
        }

        class DriverInstaller : RawDiskInstaller
        {
            public DriverInstaller(string driver)
            {
                driverFileName = driver;
            }
        }

        [Fact]
        public void RawDiskDriverInstallsAndUninstalls()
        {
            var root = TestHelpers.NewTempDirectory();
            CRawDisk.DriversFolder = Path.Combine(root, "drivers");
            var driver = Path.Combine(root, "elrawdsk.sys");
            File.WriteAllText(driver, "driver");
            var installer = new DriverInstaller(driver);
            var reboot = true;

            Assert.False(installer.IsInstalled);
            installer.Install(ref reboot);
            Assert.True(installer.IsInstalled && installer.IsSameVersion);
            Assert.False(reboot);
            File.Copy(typeof(Assert).Assembly.Location, driver, true);
            Assert.False(installer.IsSameVersion);
            installer.Install(ref reboot);
            Assert.True(installer.IsSameVersion);
            installer.Uninstall(ref reboot);
            Assert.False(installer.IsInstalled);
            File.Delete(driver);
            Assert.Throws<FileNotFoundException>(() => installer.Install(ref reboot));
        }
    }
}
