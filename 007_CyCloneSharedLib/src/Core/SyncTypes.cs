namespace CyClone.Core
{
    using System;

    /// <summary>
    /// The step of a file synchronization that failed (names of both sync engines).
    /// </summary>
    public enum FileSyncOperation
    {
        SourceFileOpenFailed,
        DestinationFileOpenFailed,
        SetDestinationLength,
        Synchronize,
        CloseSouceStreamFailed,
        CloseDestinationStreamFailed,
        CopyAttributes,
        CleanUp,
        OpenSource,
        OpenDestination,
        SetLength,
        Copy,
        CloseSource,
        CloseDestination,
        UpdateAttribute,
        IncompleteDelete,
    }

    /// <summary>
    /// A file synchronization step failed.
    /// </summary>
    public class FileSyncException : Exception
    {
        public FileSyncException(string message, FileSyncOperation operation, IcyFileSystemInfo sourceEntry, IcyFileSystemInfo destinationEntry, Exception inner)
            : base(message, inner)
        {
            Operation = operation;
            SourceEntry = sourceEntry;
            DestinationEntry = destinationEntry;
        }

        public FileSyncOperation Operation { get; private set; }

        public IcyFileSystemInfo SourceEntry { get; private set; }

        public IcyFileSystemInfo DestinationEntry { get; private set; }
    }

    public class FileChangedEventArgs : EventArgs
    {
        public FileChangedEventArgs(IcyFileSystemInfo current, IcyFileSystemInfo previous)
        {
            Current = current;
            Previous = previous;
        }

        public IcyFileSystemInfo Current { get; private set; }

        public IcyFileSystemInfo Previous { get; private set; }
    }

    public class SyncProgressEventArgs : EventArgs
    {
        public IcyFileSystemInfo Current { get; set; }

        public long CurrentOffset { get; set; }

        /// <summary>
        /// Gets or sets the progress of the current file in percent.
        /// </summary>
        public double Progress { get; set; }
    }

    public class StructureSyncProgressEventArgs : SyncProgressEventArgs
    {
        public int EntriesLeft { get; set; }

        /// <summary>
        /// Gets or sets the progress of the whole structure in percent.
        /// </summary>
        public double TotalProgress { get; set; }
    }

    /// <summary>
    /// How cyDirectory.RemoveDirectory deals with entries it cannot remove.
    /// </summary>
    public enum RemovalOperation
    {
        /// <summary>
        /// Removes what it can and marks the rest for deletion when the system restarts.
        /// </summary>
        ForceAndReboot,
    }

    public enum TransportMode
    {
    }

    /// <summary>
    /// Win32 error codes that the access checks report.
    /// </summary>
    public static class Win32Exceptions
    {
        public const int ERROR_FILE_NOT_FOUND = 2;
        public const int ERROR_ACCESS_DENIED = 5;
    }

    /// <summary>
    /// Overlap of two half-open intervals [start, end).
    /// </summary>
    public static class Range
    {
        public static IntervalOverlapKinds Detect(long firstStart, long firstEnd, long secondStart, long secondEnd)
        {
            if (firstEnd <= secondStart)
                return IntervalOverlapKinds.FirstBeforeSecond;
            if (firstStart >= secondEnd)
                return IntervalOverlapKinds.FirstAfterSecond;
            if (firstStart >= secondStart && firstEnd <= secondEnd)
                return IntervalOverlapKinds.FirstInsideSecond;
            if (firstStart <= secondStart && firstEnd >= secondEnd)
                return IntervalOverlapKinds.FirstIncludesSecond;
            return firstStart < secondStart ? IntervalOverlapKinds.FirstBeforeAndInsideSecond : IntervalOverlapKinds.FirstInsideAndAfterSecond;
        }
    }
}

namespace CyClone.Tasks
{
    using CoreLib.Threading;
    using CyClone.Core;

    public delegate void CollectStrucutreInfoDelegate(IcyDirectoryInfo source, FileInfoLevel infoLevel, int hashBlockSize, HashType hashType, bool recursive, IAbortHandle abortHandle);

    public delegate cyDiffList<int, FileInfoLevel> CompareStrucutreDelegate(IcyDirectoryInfo destination, FileInfoLevel infoLevel, IAbortHandle abortHandle);
}
