using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using CyClone;
using CyClone.Commanding;
using CyClone.Core;
using CyClone.Security;
using CyClone.Streams;
using NetLib;
using SharedLib.Commands;
using SharedLib.Dispatcher;
using SharedLib.Dispatcher.Exceptions;
using Xunit;

namespace Enterprise.Tests
{
    public class CyCloneRemoteTests
    {
        readonly MessageDispatcher server = new MessageDispatcher();
        readonly MessageDispatcher client = new MessageDispatcher { DefaultTimeout = 20000 };
        readonly string root = TestHelpers.NewTempDirectory();

        /// <summary>A server dispatcher serving CyClone's commands with a share of the folder, and a connected client.</summary>
        public CyCloneRemoteTests()
        {
            DispatcherTests.DispatcherPair(client, server, new cyCommandParser());
            HandleManager.SharesList.Add(root, new cyAccessList { AllowAny = true, Access = FileAccess.ReadWrite });
        }

        string Write(string name, byte[] data)
        {
            var path = Path.Combine(root, name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, data);
            return path;
        }

        [Fact]
        public void RemoteFileInfoReadsAndSetsMetadata()
        {
            var path = Write("a.txt", new byte[] { 1, 2, 3 });
            var info = new cyRemoteFileInfo(path, client);
            Assert.True(info.Exists && info.IsFile);
            Assert.Equal(3, info.Length);
            Assert.Equal(File.GetLastWriteTime(path), info.LastWriteTime);

            var time = new DateTime(2002, 3, 4, 5, 6, 7);
            info.LastWriteTime = time;
            info.Attributes |= FileAttributes.ReadOnly;
            info.SetFileInfo();
            Assert.Equal(time, File.GetLastWriteTime(path));
            Assert.True(new cyFileInfo(path).IsReadOnly);

            Assert.True(cyFile.Exists(path, client));
            Assert.False(cyFile.Exists(path + "x", client));
            Assert.False(new cyRemoteFileInfo(path + "x", client).Exists);

            var moved = Path.Combine(root, "b.txt");
            info.MoveTo(moved);
            Assert.True(File.Exists(moved) && !File.Exists(path));
            new cyRemoteFileInfo(moved, client).Delete();
            Assert.False(File.Exists(moved));
        }

        [Fact]
        public void RemoteDirectoryListsCreatesAndDeletes()
        {
            Write("a.txt", new byte[10]);
            Write(Path.Combine("sub", "b.txt"), new byte[20]);
            var directory = new cyRemoteDirectoryInfo(root, client);
            Assert.True(directory.Exists);
            Assert.Equal(Directory.GetFiles(root), directory.GetFiles());
            Assert.Equal(Directory.GetDirectories(root), directory.GetDirectories());
            Assert.Equal(Directory.GetFileSystemEntries(root, "*"), directory.GteFileSystemEntries("*"));
            Assert.Equal(Directory.GetFiles(root, "*", SearchOption.AllDirectories), directory.GetFiles("*", SearchOption.AllDirectories));
            Assert.Equal(30UL, directory.TotalSize);
            Assert.Equal(10UL, cyDirectory.GetDirectorySize(root, false, client));

            var names = new List<string>();
            using (var context = directory.GetEnumerationContext())
                for (var entry = context.FindFirstInfo(); entry != null; entry = context.FindNextInfo())
                    names.Add(entry.Name + (entry is cyRemoteDirectoryInfo ? "/" : ""));
            Assert.Equal(new[] { "../", "./", "a.txt", "sub/" }, names.OrderBy(n => n, StringComparer.Ordinal));

            var created = (cyRemoteDirectoryInfo)directory.GetChildDirectoryInfo(Path.Combine("new", "deeper"), false);
            created.Create();
            Assert.True(Directory.Exists(created.FullName) && cyDirectory.Exists(created.FullName, client));
            var junction = Path.Combine(root, "j");
            cyDirectory.JunctionCreate(junction, Path.Combine(root, "sub"), false, client);
            Assert.True(cyDirectory.JunctionExists(junction, client) && File.Exists(Path.Combine(junction, "b.txt")));
            cyDirectory.JunctionDelete(junction, client);
            Assert.False(Directory.Exists(junction));
            new cyRemoteDirectoryInfo(Path.Combine(root, "new"), client).Delete();
            Assert.False(Directory.Exists(Path.Combine(root, "new")));
        }

        [Fact]
        public void RemoteDrivesAndFreeSpace()
        {
            var drives = cyDrive.GetDrives(client);
            var drive = cyDrive.GetDriveInfo(root, client);
            Assert.Contains(drives, d => d.Name == drive.Name && d.TotalSize == drive.TotalSize);
            Assert.True(drive.IsReady && drive.TotalSize > 0 && drive.AvailableFreeSpace > 0);
            Assert.Equal(drive.Name, new cyRemoteDirectoryInfo(root, client).GetRootInfo().Name);
        }

        [Fact]
        public void RemoteStreamReadsWritesAndCopies()
        {
            var data = CyCloneTests.Bytes(300000, 5);
            var source = Write("source.bin", data);
            var copy = new MemoryStream();
            using (var stream = new cyRemoteFileInfo(source, client).OpenRead())
            {
                Assert.Equal(data.Length, stream.Length);
                stream.CopyTo(copy, 65536);
                Assert.Equal(data.Length, stream.Position);
                Assert.Equal(TransformLib.Transformation.CalculateMD5(data), stream.GetMD5Hash());
                Assert.Equal(TransformLib.Transformation.CalculateMD5(data.Skip(10).Take(100).ToArray()), stream.GetMD5Hash(10, 100));
            }
            Assert.Equal(data, copy.ToArray());

            var target = Path.Combine(root, "target.bin");
            using (var stream = new cyRemoteFileStream(target, FileMode.Create, FileAccess.ReadWrite, FileShare.None, 4096, FileOptions.None, client))
            {
                stream.Write(data, 100, 5000);
                stream.Seek(2, SeekOrigin.Begin);
                stream.Write(new byte[] { 7, 7 }, 0, 2);
                stream.SetLength(4000);
                stream.Flush(true);
            }
            var expected = data.Skip(100).Take(4000).ToArray();
            expected[2] = expected[3] = 7;
            Assert.Equal(expected, File.ReadAllBytes(target));
        }

        [Fact]
        public void BlockAndMulticastWritersReachRemoteStreams()
        {
            var data = CyCloneTests.Bytes(150000, 6);
            var streams = new[] { "a", "b" }.Select(name =>
                new cyRemoteFileStream(Path.Combine(root, name), FileMode.Create, FileAccess.ReadWrite, FileShare.None, 4096, FileOptions.None, client)).ToArray();
            var blockWriter = new cyBlockStreamWriter();
            foreach (var stream in streams)
                blockWriter.Add(stream);
            blockWriter.Write(data, 0, 1000, streams.ToList<IcyRemoteFileStream>());
            blockWriter.Write(data, 1000, 500, new List<IcyRemoteFileStream> { streams[1] });
            Assert.Equal(500, blockWriter.LastWriteAmount);
            blockWriter.Close();
            Assert.Equal(data.Take(1000), File.ReadAllBytes(Path.Combine(root, "a")));
            Assert.Equal(data.Take(1500), File.ReadAllBytes(Path.Combine(root, "b")));

            var multicast = new cyRemoteFileStream(Path.Combine(root, "m"), FileMode.Create, FileAccess.ReadWrite, FileShare.None, 4096, FileOptions.None, client);
            var receiver = client.CreateSyncOperation(CommandType.FileOperation, FileOperations.MutilcastStream, "127.0.0.1", 0);
            receiver.StartEx();
            var udp = new SocketConnection(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            udp.Connect(new IPEndPoint(IPAddress.Loopback, (int)receiver.Data[0]));
            var writer = new cyMultiCastStreamsWriter(udp);
            writer.Add(multicast, receiver);
            writer.SelectStreams();
            writer.Write(data, 0, data.Length);
            Assert.Equal(data.Length, writer.LastWriteAmount);
            Assert.Empty(writer.FailedStreams);
            receiver.Release();
            multicast.Close();
            Assert.Equal(data, File.ReadAllBytes(Path.Combine(root, "m")));
        }

        [Fact]
        public void RemoteStructureMatchesTheServerFolder()
        {
            Write("a.txt", new byte[] { 1 });
            Write(Path.Combine("sub", "big.bin"), CyCloneTests.Bytes(100000, 7));
            const FileInfoLevel level = FileInfoLevel.Files | FileInfoLevel.Folders | FileInfoLevel.Size | FileInfoLevel.MD5Hash;
            var local = new cyStructure(root) { InfoLevel = level };
            local.Get();
            var remote = new cyStructure(new cyRemoteDirectoryInfo(root, client)) { InfoLevel = level };
            remote.Get();
            Func<cyStructure, string[]> view = s => s.Entries.Select(e => $"{e.RelativePath} {e.Length} {(e as IcyFileInfo)?.Hash}").OrderBy(e => e).ToArray();
            Assert.Equal(view(local), view(remote));

            var fetched = client.CreateSyncOperation(CommandType.FileSystem, FileOperations.GetStructure, root, level, true, 4096, HashType.CRC32);
            fetched.StartEx();
            fetched.WaitCompleteEx();
            Assert.Equal(view(local), view((cyStructure)fetched.Data[0]));

            var copy = TestHelpers.NewTempDirectory();
            HandleManager.SharesList.Add(copy, new cyAccessList { AllowAny = true, Access = FileAccess.ReadWrite });
            Directory.CreateDirectory(Path.Combine(copy, "extra"));
            local.Destination = TestHelpers.NewTempDirectory();
            Assert.Throws<UnauthorizedAccessException>(() => cyDirectory.GetDiffList(local.ToByteArray(), client, 20000));
            local.Destination = copy;
            local.InfoLevel |= FileInfoLevel.Extras;
            var diff = cyDirectory.GetDiffList(local.ToByteArray(), client, 20000);
            Assert.Equal(3, diff.Count);
            Assert.True(diff.Values.All(flags => flags.HasFlag(FileInfoLevel.Missing)));
            Assert.Equal("extra", diff.Extras.Single().Name);

            var create = client.CreateSyncOperation(CommandType.FileSystem, FileOperations.CreateStructure, local.ToByteArray());
            create.StartEx();
            create.WaitUpdateEx();
            Assert.Equal(3, ((cyDiffList<int, FileInfoLevel>)create.Data[0]).Count);
            create.SendUpdate(FileOperations.Execute, true);
            create.WaitCompleteEx();
            Assert.Equal(new[] { "sub" }, Directory.GetDirectories(copy).Select(Path.GetFileName));
        }

        [Fact]
        public void AReadOnlyShareRefusesRemoteWrites()
        {
            var readOnly = TestHelpers.NewTempDirectory();
            var readers = new cyAccessList { Access = FileAccess.Read };
            readers.Add(server);
            HandleManager.SharesList.Add(readOnly, readers);
            var path = Path.Combine(readOnly, "f");
            File.WriteAllText(path, "f");

            var started = DateTime.Now;
            Assert.Equal(1, new cyRemoteFileInfo(path, client).Length);
            var denied = Assert.Throws<UnauthorizedAccessException>(() =>
                new cyRemoteFileStream(path, FileMode.Open, FileAccess.Write, FileShare.None, 4096, FileOptions.None, client));
            Assert.Equal(5, ((System.ComponentModel.Win32Exception)denied.InnerException).NativeErrorCode);
            Assert.Throws<UnauthorizedAccessException>(() => cyFile.Delete(path, client));
            Assert.Throws<UnauthorizedAccessException>(() => cyDirectory.Create(Path.Combine(readOnly, "d"), client));
            Assert.Throws<UnauthorizedAccessException>(() => cyFile.Exists("/etc/hostname", client));
            Assert.True(DateTime.Now - started < TimeSpan.FromSeconds(10));
            Assert.True(File.Exists(path));

            var malformed = client.CreateSyncOperation(CommandType.FileSystem, FileOperations.FileExist);
            Assert.Throws<InvalidParametersException>(() => malformed.StartEx());
        }

        [Fact]
        public void ExampleListsTheFolder()
        {
            Write("hello.txt", System.Text.Encoding.ASCII.GetBytes("hello example"));
            Write(Path.Combine("sub", "x.bin"), new byte[] { 1, 2 });
            var program = Path.Combine(TestHelpers.RepositoryRoot, "008_SharedLib", "example", "bin", "Debug", "net48", "SharedLibExample.exe");
            var (exitCode, output) = TestHelpers.Run("mono", $"\"{program}\" \"{root}\"");
            Assert.True(exitCode == 0, output);
            Assert.Contains("hello.txt", output);
            Assert.Contains("sub", output);
            Assert.Contains("hello example".Length.ToString(), output);
        }
    }
}
