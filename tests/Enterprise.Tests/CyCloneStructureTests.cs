using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using CoreLib.Threading;
using CyClone;
using CyClone.Core;
using TransformLib;
using Xunit;

namespace Enterprise.Tests
{
    public class CyCloneStructureTests
    {
        const FileInfoLevel Level = FileInfoLevel.Files | FileInfoLevel.Folders | FileInfoLevel.Size | FileInfoLevel.MD5Hash |
            FileInfoLevel.HashTable | FileInfoLevel.Extras;

        /// <summary>a.txt, sub/big.bin (20000 bytes) and sub/deep/c.txt</summary>
        static string Tree()
        {
            var root = TestHelpers.NewTempDirectory();
            Directory.CreateDirectory(Path.Combine(root, "sub", "deep"));
            File.WriteAllText(Path.Combine(root, "a.txt"), "alpha");
            File.WriteAllBytes(Path.Combine(root, "sub", "big.bin"), CyCloneTests.Bytes(20000, 4));
            File.WriteAllText(Path.Combine(root, "sub", "deep", "c.txt"), "gamma");
            return root;
        }

        static cyStructure Scan(string root)
        {
            var structure = new cyStructure(root) { HashType = HashType.CRC32, HashSize = 4096, InfoLevel = Level };
            structure.Get();
            return structure;
        }

        static void PatchByte(string file, int position)
        {
            var data = File.ReadAllBytes(file);
            data[position] ^= 0xFF;
            File.WriteAllBytes(file, data);
        }

        static string[] Files(string root)
        {
            return Directory.GetFiles(root, "*", SearchOption.AllDirectories).Select(f => f.Substring(root.Length)).OrderBy(f => f).ToArray();
        }

        static void AssertSameFiles(string expected, string actual)
        {
            Assert.Equal(Files(expected), Files(actual));
            foreach (var file in Files(expected))
            {
                Assert.Equal(File.ReadAllBytes(expected + file), File.ReadAllBytes(actual + file));
                Assert.Equal(File.GetLastWriteTimeUtc(expected + file), File.GetLastWriteTimeUtc(actual + file));
            }
        }

        [Fact]
        public void StructureScansAndDiffsAChangedDirectory()
        {
            var source = Tree();
            var structure = Scan(source);
            Assert.Equal(3, structure.FilesCount);
            Assert.Equal(2, structure.DirectoriesCount);
            Assert.Equal(20010, structure.TotalSize);
            Assert.Equal(20010UL, cyDirectory.GetDirectorySize(source, true));
            Assert.Equal(5UL, cyDirectory.GetDirectorySize(source, false));

            var destination = TestHelpers.NewTempDirectory();
            new cyFileStructureSync(structure).Sync(new cyDirectoryInfo(destination), false, CancellationToken.None);
            PatchByte(Path.Combine(destination, "sub", "big.bin"), 5000);
            File.AppendAllText(Path.Combine(destination, "sub", "deep", "c.txt"), "!");
            File.Delete(Path.Combine(destination, "a.txt"));
            File.WriteAllText(Path.Combine(destination, "sub", "extra.txt"), "extra");

            var loaded = Transformation.DeSerialize<cyStructure>(structure.ToByteArray());
            Func<string, int> id = name => loaded.Entries.Single(e => e.Name == name).Id;
            var diff = loaded.Compare(new cyDirectoryInfo(destination));
            Assert.Equal(3, diff.Count);
            Assert.True(diff.IsMissingDiff(id("a.txt")));
            Assert.Equal(1, diff.GetDiffLength(id("c.txt")));
            Assert.True(diff[id("big.bin")].HasFlag(FileInfoLevel.HashTableDifference | FileInfoLevel.MD5Hash));
            Assert.Equal(new[] { 4096L }, diff.HashDiffList[id("big.bin")].Keys);
            Assert.Equal("extra.txt", diff.Extras.Single().Name);

            var changed = loaded.FromDiffList(diff);
            Assert.Equal(3, changed.FilesCount);
            Assert.Equal(0, changed.DirectoriesCount);
            Assert.Equal(new[] { 4096L }, changed.HashTable[id("big.bin")].Keys);
        }

        [Fact]
        public void StructureMirrorsCreatesAndMerges()
        {
            var source = Tree();
            var structure = Scan(source);
            var destination = TestHelpers.NewTempDirectory();
            File.WriteAllText(Path.Combine(destination, "extra.txt"), "extra");
            Directory.CreateDirectory(Path.Combine(destination, "old", "older"));

            structure.Create(destination, true);
            Assert.True(Directory.Exists(Path.Combine(destination, "sub", "deep")));
            Assert.Equal(new[] { "sub" }, Directory.GetFileSystemEntries(destination).Select(Path.GetFileName));

            var merged = new cyStructure();
            merged.Merge(structure);
            var name = Path.GetFileName(source);
            Assert.Equal(0, structure.TotalEntries);
            Assert.Equal(3, merged.FilesCount);
            Assert.Equal(3, merged.DirectoriesCount);
            Assert.Contains(merged.Entries, e => e.RelativePath == Path.Combine(name, "sub", "big.bin"));
            Assert.Equal(merged.Entries.Count, merged.Entries.Select(e => e.Id).Distinct().Count());
        }

        [Fact]
        public void EachSyncEngineBringsTheTargetToTheSource()
        {
            var source = Tree();
            var structure = Scan(source);
            var first = Path.Combine(TestHelpers.NewTempDirectory(), "first");
            new cyStructureSync().Sync(structure, new cyDirectoryInfo(first), false, new AbortHandle());
            AssertSameFiles(source, first);

            // only the changed block of the changed file is written again
            PatchByte(Path.Combine(first, "sub", "big.bin"), 5000);
            PatchByte(Path.Combine(first, "sub", "big.bin"), 9000);
            var changed = structure.FromDiffList(structure.Compare(new cyDirectoryInfo(first)));
            var blockSync = new cyStructureSync();
            blockSync.Sync(changed, new cyDirectoryInfo(first), false, new AbortHandle());
            Assert.Equal(2 * 4096, blockSync.TotalWritten);
            AssertSameFiles(source, first);

            var second = TestHelpers.NewTempDirectory();
            var sync = new cyFileStructureSync(Scan(source));
            var progress = new List<StructureSyncProgressEventArgs>();
            sync.Progress += (sender, e) => progress.Add((StructureSyncProgressEventArgs)e);
            sync.Sync(new cyDirectoryInfo(second), false, CancellationToken.None);
            AssertSameFiles(source, second);
            Assert.Equal(0, sync.EntriesLeft);
            Assert.Equal(100, progress.Last().TotalProgress);

            var third = TestHelpers.NewTempDirectory();
            var sourceFile = new cyFileInfo(Path.Combine(source, "a.txt"));
            var targetFile = new cyFileInfo(Path.Combine(third, "a.txt"), false);
            cyFile.SyncFile(sourceFile, targetFile, FileInfoLevel.LEVEL_LASTWRITETIME | FileInfoLevel.LEVEL_ATTRIBUTES);
            Assert.Equal("alpha", File.ReadAllText(Path.Combine(third, "a.txt")));
            Assert.Equal(sourceFile.LastWriteTime, new cyFileInfo(Path.Combine(third, "a.txt")).LastWriteTime);
        }

        [Fact]
        public void AbortAndCancellationStopTheSync()
        {
            var source = Tree();
            var abort = new AbortHandle();
            var sync = new cyStructureSync();
            var files = 0;
            sync.FileChanged += (sender, e) => { if (e.Current.IsFile && ++files == 2) abort.Abort(); };
            var target = TestHelpers.NewTempDirectory();
            sync.Sync(Scan(source), new cyDirectoryInfo(target), false, abort);
            // the first file is synced, the second was aborted and deleted, the third never started
            Assert.Equal(2, files);
            Assert.Single(Directory.GetFiles(target, "*", SearchOption.AllDirectories));

            var cancel = new CancellationTokenSource();
            var fileSync = new cyFileStructureSync(Scan(source));
            var errors = new List<Exception>();
            fileSync.FileChanged += (sender, e) => { if (e.Current.IsFile) cancel.Cancel(); };
            fileSync.Error += (sender, e) => errors.Add(e.Exception);
            target = TestHelpers.NewTempDirectory();
            fileSync.Sync(new cyDirectoryInfo(target), false, cancel.Token);
            Assert.Empty(Directory.GetFiles(target, "*", SearchOption.AllDirectories));
            Assert.IsAssignableFrom<OperationCanceledException>(errors.Single());
        }

        [Fact]
        public void AFailingFileIsRetriedThenReported()
        {
            var source = Tree();
            var structure = Scan(source);
            File.Delete(Path.Combine(source, "a.txt"));
            var sync = new cyStructureSync { RetryCount = 2, RetryWait = 50 };
            var errors = new List<Exception>();
            sync.Error += (sender, e) => errors.Add(e.Exception);
            var target = TestHelpers.NewTempDirectory();
            sync.Sync(structure, new cyDirectoryInfo(target), false, new AbortHandle());

            Assert.Equal(FileSyncOperation.SourceFileOpenFailed, ((FileSyncException)errors.Single()).Operation);
            Assert.Equal(2, Directory.GetFiles(target, "*", SearchOption.AllDirectories).Length);

            // a file that fails once is copied on its one retry
            var fileSync = new cyFileStructureSync(structure) { RetryCount = 1, RetryWait = 50 };
            fileSync.Error += (sender, e) => File.WriteAllText(Path.Combine(source, "a.txt"), "alpha");
            target = TestHelpers.NewTempDirectory();
            fileSync.Sync(new cyDirectoryInfo(target), false, CancellationToken.None);
            Assert.Equal("alpha", File.ReadAllText(Path.Combine(target, "a.txt")));

            // a directory that cannot be created does not stop the rest
            target = TestHelpers.NewTempDirectory();
            File.WriteAllText(Path.Combine(target, "sub"), "in the way");
            new cyFileStructureSync(Scan(source)).Sync(new cyDirectoryInfo(target), false, CancellationToken.None);
            Assert.Equal("alpha", File.ReadAllText(Path.Combine(target, "a.txt")));
        }
    }
}
