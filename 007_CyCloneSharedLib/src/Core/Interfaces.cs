namespace CyClone.Core
{
    using System;
    using System.IO;
    using System.Threading;
    using Microsoft.Win32.SafeHandles;
    using SharedLib.Dispatcher;

    /// <summary>
    /// A file or directory, local or remote.
    /// </summary>
    public interface IcyFileSystemInfo
    {
        int Id { get; set; }
        string Name { get; }
        string FullName { get; }
        string RelativePath { get; set; }
        FileAttributes Attributes { get; set; }
        DateTime CreationTime { get; set; }
        DateTime LastAccessTime { get; set; }
        DateTime LastWriteTime { get; set; }
        long Length { get; }
        bool Exists { get; }
        bool IsFile { get; }
        bool IsDirectory { get; }
        bool IsReadOnly { get; }
        FileInfoLevel Flags { get; set; }

        bool GetFileInfo();
        void SetFileInfo();
        void SetAtributes();
        void Delete();
    }

    public interface IcyFileInfo : IcyFileSystemInfo
    {
        string Hash { get; set; }

        Stream Open(FileMode Mode, FileAccess Access, FileShare Share, int BufferSize, FileOptions Options);
        Stream OpenRead();
    }

    public interface IcyDirectoryInfo : IcyFileSystemInfo
    {
        bool IsCurrentOrParent { get; }

        void Create();
        IcyDirectoryInfo GetChildDirectoryInfo(string relativePath);
        IcyFileInfo GetChildFileInfo(string relativePath);
        IEnumerationContext GetEnumerationContext();
    }

    public interface IcyRemoteFileSystemInfo
    {
        IMessageDispatcher Dispatcher { get; }
    }

    public interface IcyRemoteFileInfo : IcyFileInfo, IcyRemoteFileSystemInfo
    {
    }

    public interface IcyRemoteDirectoryInfo : IcyDirectoryInfo, IcyRemoteFileSystemInfo
    {
    }

    public interface IcyDriveInfo
    {
        string Name { get; }
        ulong AvailableFreeSpace { get; }
        ulong TotalFreeSpace { get; }
        DriveType DriveType { get; }
        ulong TotalSize { get; }
        string VolumeLabel { get; }
        string DriveFormat { get; }
        uint ClusterSize { get; }
        bool IsReady { get; }
        IcyDirectoryInfo RootDirectory { get; }
    }

    public interface IcyRemoteDriveInfo : IcyDriveInfo
    {
    }

    /// <summary>
    /// A find-first/find-next walk through a directory.
    /// </summary>
    public interface IEnumerationContext : IDisposable
    {
        bool IsOpen { get; }

        IcyFileSystemInfo FindFirstInfo();
        IcyFileSystemInfo FindNextInfo();
        IcyFileSystemInfo FindNextEntry();
        void Close();
    }

    /// <summary>
    /// A file opened on behalf of a remote dispatcher.
    /// </summary>
    public interface IcyHandleInfo
    {
        IMessageDispatcher Dispatcher { get; }
        int SystemPointer { get; }
        bool IsClosed { get; }
        string FullName { get; }
        FileStream FileStream { get; }
        SafeFileHandle SafeHandle { get; }
        uint OpenAcess { get; }

        void Close();
    }

    public interface IcyAction
    {
        ManualResetEvent ResetEvent { get; }
        bool IsSucessfull { get; }
        Exception LastError { get; }
    }

    public interface IPatchBlock
    {
        long SourceOffset { get; set; }
        long DestinationOffset { get; set; }
        long DataLength { get; set; }
    }

    public interface IcyStructure
    {
    }

    public interface IcyDiffList
    {
    }

    public interface IcySync
    {
    }

    public interface IcyStreamsWriter
    {
    }

    public interface IcyRemoteFileStream
    {
    }
}
