/*
 * Holds the settings, progress counters and events shared by file synchronizers, plus the routine
 * that copies one file's data and attributes. SyncFile opens the source for reading and the
 * destination for writing, sizes the destination to match the source, then hands both streams to
 * SyncStreams. SyncStreams copies either the whole stream or only the blocks at the given offsets.
 * Progress reaches listeners as property change notifications on CurrentOffset and TotalWritten,
 * and each failing step is rethrown as a FileSyncException tagged with the step that failed.
 */
using System;
using System.IO;
using System.Security;
using System.Threading;
using CoreLib;
using CoreLib.Threading;
using SharedLib;
using System.Security.Principal;
using CyClone.Core;

namespace CyClone.Core
{
    public abstract class cySyncBase : PropertyChangedNotificator, IcySync
    {
        #region Properties

        public event EventHandler<FileChangedEventArgs> FileChanged;
        public event EventHandler<ExceptionEventArgs> Error;
        public event EventHandler<SyncProgressEventArgs> Progress;

        public bool DeleteIncompleteFiles
        {
            get
            {
                return delteIncomplete;
            }

            set
            {
                delteIncomplete = value;
                this.RaisePropertyChanged("DeleteIncompleteFiles");
            }
        }

        public IcyFileSystemInfo CurrentFile
        {
            get
            {
                return currentFile;
            }

            // PropertyChanged is raised before FileChanged, and FileChanged carries both the new
            // file and the one it replaced.
            protected set
            {
                var oldValue = this.currentFile;
                currentFile = value;
                this.RaisePropertyChanged("CurrentFile");
                this.RaiseFileChanged(value, oldValue);
            }
        }

        public int ReadBufferSize
        {
            get
            {
                return readBufferSize;
            }

            set
            {
                // Values below 8192 are rejected, and the default is 262144. This size is also the
                // chunk size of a whole-file copy in SyncStreams.
                if (value < 8192)
                {
                    throw new ArgumentException("Buffer size cannot be smaller than 8192 bytes.");
                }
                readBufferSize = value;
                this.RaisePropertyChanged("ReadBufferSize");
            }
        }

        public int WriteBufferSize
        {
            get
            {
                return writeBufferSize;
            }

            set
            {
                // This has the same 8192-byte floor as ReadBufferSize and is passed as the buffer
                // size when the destination is opened.
                if (value < 8192)
                {
                    throw new ArgumentException("Buffer size cannot be smaller than 8192 bytes.");

                }
                this.writeBufferSize = value;
                this.RaisePropertyChanged("WriteBufferSize");
            }
        }

        public long CurrentOffset
        {
            get
            {
                return currentOffset;
            }

            // Only SyncStreams moves this value.
            private set
            {
                currentOffset = value;
                this.RaisePropertyChanged("CurrentOffset");
            }
        }

        public long TotalWritten
        {
            get
            {
                return totalWritten;
            }

            protected set
            {
                totalWritten = value;
                this.RaisePropertyChanged("TotalWritten");
            }
        }

        public int RetryCount
        {
            get
            {
                return retryCount;
            }

            set
            {
                // Zero is allowed, and negative counts are rejected.
                if (value < 0)
                {
                    throw new ArgumentException("Retry Count must me be greater or equal to zero", "RetryCount");
                }
                retryCount = value;
                RaisePropertyChanged("RetryCount");
            }
        }

        public int RetryWait
        {
            get
            {
                return retryWait;
            }

            set
            {
                retryWait = value;
                RaisePropertyChanged("RetryWait");
            }
        }

        public bool ResumeOnFileErrors
        {
            get
            {
                return resumeOnFileErrors;
            }

            set
            {
                resumeOnFileErrors = value;
                RaisePropertyChanged("ResumeOnFileErrors");
            }
        }

        #endregion

        #region fields

        protected IcyFileSystemInfo currentFile;
        private int retryCount;
        private long currentOffset;
        private long totalWritten;
        private int readBufferSize = 262144;  
        private int writeBufferSize = 262144;
        private int retryWait = 5000;
        /// <summary>
        /// This is true by default, so RaiseOrThrow reports errors through the Error event unless
        /// it is changed.
        /// </summary>
        private bool resumeOnFileErrors = true;
        private bool delteIncomplete = true;
        #endregion

        #region Methods

        protected void RaiseFileChanged(IcyFileSystemInfo currentFile, IcyFileSystemInfo previousFile)
        {
            if (FileChanged != null)
            {
                FileChanged(this, new FileChangedEventArgs(currentFile, previousFile));
            }
        }

        protected void RaiseProgressEvent(SyncProgressEventArgs args)
        {
            if (args == null)
            {
                throw new ArgumentNullException("args");
            }

            if (this.Progress != null)
            {
                this.Progress(this, args);
            }
        }

        protected void RaiseErrorEvent(Exception ex)
        {
            if (ex == null)
            {
                throw new ArgumentNullException("ex");
            }

            if (Error != null)
            {
                Error(this, new ExceptionEventArgs(ex));
            }
        }

        protected void AddWritten(int amount)
        {
            // Interlocked.Add returns the updated total, which is then assigned through the
            // property so that listeners get a TotalWritten notification.
            this.TotalWritten = Interlocked.Add(ref totalWritten, amount);
        }

        protected void RemoveWritten(int amount)
        {
            this.TotalWritten = Interlocked.Add(ref totalWritten, amount * -1);
        }

        protected void ThrowFileSyncException(string message, FileSyncOperation operation, IcyFileInfo source, IcyFileInfo destination, Exception inner)
        {
            // This always throws, so in SyncFile each catch block ends the method here after any
            // cleanup.
            throw new FileSyncException(message, operation, source, destination, inner);
        }

        protected void RaiseOrThrow(Exception ex)
        {
            // When true, the exception only goes to Error listeners and execution continues. When
            // false, it is rethrown to the caller.
            if (ResumeOnFileErrors)
            {
                RaiseErrorEvent(ex);
            }
            else
            {
                throw ex;
            }
        }

        #endregion

        #region virtual methods

        /// <summary>
        /// Each step has its own try block so that the FileSyncException names the exact step. On
        /// an open, sizing or copy failure, both streams are first closed through SafeCloseStreams,
        /// which reports close errors as events instead of throwing, so the FileSyncException is
        /// what escapes. Null offsets mean a full copy.
        /// </summary>
        protected virtual void SyncFile(IcyFileInfo sourceFile, IcyFileInfo destinationFile, long[] offsets, int blockSize, IAbortHandle abortHandle)
        {
            Stream sourceStream = null;
            Stream destinationStream = null;

            try
            {
                // The source is shared for read and write, so it can be read while it is open
                // elsewhere for writing.
                sourceStream = sourceFile.Open(FileMode.Open, FileAccess.Read, FileShare.ReadWrite, ReadBufferSize, FileOptions.SequentialScan);
            }
            catch (Exception ex)
            {
                SafeCloseStreams(sourceStream, destinationStream);
                ThrowFileSyncException("Source file could not be opened", FileSyncOperation.SourceFileOpenFailed, sourceFile, destinationFile, ex);
            }

            try
            {
                // The read-only attribute is cleared first, because opening a read-only file with
                // FileAccess.ReadWrite would fail.
                if(destinationFile.IsReadOnly)
                {
                    destinationFile.Attributes = destinationFile.Attributes & ~FileAttributes.ReadOnly;
                    destinationFile.SetAtributes();
                }

                // OpenOrCreate keeps existing contents, which the offset mode needs when it
                // overwrites only selected blocks. FileShare.None keeps other handles out during
                // the copy.
                destinationStream = destinationFile.Open(FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None, WriteBufferSize, FileOptions.SequentialScan);
            }
            catch (Exception ex)
            {
                SafeCloseStreams(sourceStream, destinationStream);
                ThrowFileSyncException("Destination file could not be opened", FileSyncOperation.DestinationFileOpenFailed, sourceFile, destinationFile, ex);
            }

            try
            {
                if (sourceFile.Length != destinationFile.Length)
                {
                    // This truncates a longer destination or extends a shorter one, so the
                    // destination ends up with the source's length even when only some blocks are
                    // copied.
                    destinationStream.SetLength(sourceFile.Length);                    
                }

            }
            catch (Exception ex)
            {
                SafeCloseStreams(sourceStream, destinationStream);
                ThrowFileSyncException("Could not set destination file length", FileSyncOperation.SetDestinationLength, sourceFile, destinationFile, ex);

            }

            try
            {
                SyncStreams(sourceStream, destinationStream, offsets, blockSize, abortHandle);
            }
            catch (Exception ex)
            {
                SafeCloseStreams(sourceStream, destinationStream);
                ThrowFileSyncException("Streams synchronization failed.", FileSyncOperation.Synchronize, sourceFile, destinationFile, ex);
            }


            try
            {
                if (sourceStream != null)
                {
                    sourceStream.Close();
                }
            }
            catch (Exception ex)
            {
                ThrowFileSyncException("Source file stream could not be closed", FileSyncOperation.CloseSouceStreamFailed, sourceFile, destinationFile, ex);
            }

            try
            {
                if (destinationStream != null)
                {
                    destinationStream.Close();
                }

            }
            catch (Exception ex)
            {
                ThrowFileSyncException("Destination file stream could not be closed", FileSyncOperation.CloseDestinationStreamFailed, sourceFile, destinationFile, ex);
            }


            // After an abort the data may be partial, so attributes are not copied, and the
            // destination keeps the length set earlier.
            if (!abortHandle.IsAborted)
            {
                try
                {
                    cyFile.CopyAttributes(sourceFile, destinationFile);
                }
                catch (Exception ex)
                {
                    ThrowFileSyncException("Could not set destination file attributes", FileSyncOperation.CopyAttributes, sourceFile, destinationFile, ex);
                }
            }
        }

        protected void SafeCloseStreams(Stream sourceStream, Stream destinationStream)
        {
            // Each stream is closed in its own try block, so a failure on the source does not stop
            // the destination from being closed. Failures go to the Error event rather than being
            // thrown.
            try
            {
                if (sourceStream != null)
                {
                    sourceStream.Close();
                }
            }
            catch (Exception ex)
            {
                RaiseErrorEvent(new Exception("Source file stream could not be closed.", ex));
            }
            try
            {
                if (destinationStream != null)
                {
                    destinationStream.Close();
                }
            }
            catch (Exception ex)
            {
                RaiseErrorEvent(new Exception("Destination file stream could not be closed.", ex));
            }
        }

        /// <summary>
        /// Copies data between matching positions in both streams. With offsets, each offset gets
        /// one block of up to blockSize bytes and then the method returns. An empty array copies
        /// nothing, and null offsets copy the whole source from position zero. Every write is added
        /// to TotalWritten, and an abort returns quietly, leaving the destination partly written.
        /// </summary>
        protected void SyncStreams(Stream source, Stream destination, long[] offsets, int blockSize, IAbortHandle abortHandle)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }
            if (destination == null)
            {
                throw new ArgumentNullException("destination");
            }

            if (offsets != null)
            {
                foreach (var offset in offsets)
                {
                    var sourceLenght = source.Length;
                    var writeLength = blockSize;
                    var remainLenght = sourceLenght;

                    // Both streams are positioned at the same offset so that the block lands where
                    // it was read from.
                    source.Seek(offset, SeekOrigin.Begin);
                    destination.Seek(offset, SeekOrigin.Begin);
                    CurrentOffset = offset;

                    var buffer = new byte[blockSize];

                    var dataAmount = source.Read(buffer, 0, buffer.Length);
                    // This counts what is still owed for the block, since Read may return fewer
                    // bytes than were asked for.
                    remainLenght = writeLength - dataAmount;

                    destination.Write(buffer, 0, dataAmount);
                    this.AddWritten(dataAmount);

                    // For example, with blockSize 4096, offset 8192 and a 10000-byte source, the
                    // first read returns at most 1808 bytes, leaving 2288 owed. The next read
                    // returns 0 at end of file and the loop breaks, so a block at the tail is
                    // simply shorter.
                    while (remainLenght > 0)
                    {
                        // Abort is checked only between reads within a block, and returning here
                        // also skips the remaining offsets.
                        if (abortHandle != null && abortHandle.IsAborted)
                        {
                            return;
                        }

                        dataAmount = source.Read(buffer, 0, (int)remainLenght);
                        if (dataAmount == 0)
                        {
                            break;
                        }

                        remainLenght -= dataAmount;

                        destination.Write(buffer, 0, dataAmount);
                        this.AddWritten(dataAmount);
                    }
                }

                return;
            }

            // In whole-file mode, one ReadBufferSize chunk is copied, then the loop repeats until
            // the source length is covered or Read returns 0.
            source.Seek(0, SeekOrigin.Begin);
            destination.Seek(0, SeekOrigin.Begin);
            var length = source.Length;
            var rLength = length;

            var data = new byte[ReadBufferSize];
            var read = 0;

            //reading the intial block
            read = source.Read(data, 0, data.Length);
            destination.Write(data, 0, read);
            this.AddWritten(read);
            rLength = length - read; // first write

            // CurrentOffset tracks the bytes copied so far. With a 600000-byte source and a
            // 262144-byte buffer it goes 262144, 524288, then 600000.
            CurrentOffset = length - rLength;

            while (rLength > 0)
            {
                // The first chunk is always copied before the abort flag is looked at.
                if (abortHandle != null && abortHandle.IsAborted)
                {
                    return;
                }

                read = source.Read(data, 0, data.Length);

                // A zero read ends the copy even if fewer bytes came back than the Length taken at
                // the start.
                if (read == 0)
                {
                    break;
                }

                rLength -= read;

                destination.Write(data, 0, read);
                this.AddWritten(read);

                CurrentOffset = length - rLength;
            }
        }

        #endregion
    }
  }
