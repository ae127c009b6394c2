/*
 * Copies a structure's directories and files into a destination directory. After it checks its
 * arguments it records the source and its total size, which raises change notifications, and
 * creates the destination if it is missing. It first recreates each directory and copies its
 * attributes, then syncs each file through SyncFile, passing the structure's block hashes when it
 * has any and retrying failed attempts. Abort is checked before each item. When substractSource is
 * set, each handled item is removed from the source structure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using TransformLib.Serialization;
using CoreLib.Threading;
using CoreLib;

namespace CyClone.Core
{
    public class cyStructureSync : cySyncBase
    {
        private long total;
        private cyStructure sourceStructure;

        public cyStructureSync()
            : base()
        {
        }

        #region Properties
        /// <summary>
        /// Set from the source's TotalSize before any item is removed, so it is not lowered when
        /// substractSource removes items.
        /// </summary>
        public long Total
        {
            get
            {
                return total;
            }

            protected set
            {
                total = value;
                this.RaisePropertyChanged("Total");
            }
        }

        public cyStructure SourceStructure
        {
            get
            {
                return sourceStructure;
            }

            protected set
            {
                sourceStructure = value;
                base.RaisePropertyChanged("SourceStructure");
            }
        }

        #endregion

        #region Methods

        public void Sync(cyStructure source, IcyDirectoryInfo destination, bool substractSource, IAbortHandle abortHandle)
        {
            #region validation

            if (destination == null)
            {
                throw new ArgumentNullException("Destination", "Destination may not be null");
            }

            if (abortHandle == null)
            {
                throw new ArgumentNullException("AbortHandle", "Abort Handle may not be null");
            }

            if (source == null)
            {
                throw new ArgumentNullException("Source", "Source Structure may not be null");
            }

            #endregion

            this.SourceStructure = source;
            this.Total = source.TotalSize;

            if (!destination.Exists)
            {
                destination.Create();
            }

            // All directories are processed before any file, so the whole directory tree exists by
            // the time files are written.
            foreach (var directory in source.GetDirectories())
            {
                // An abort returns at once; the remaining items are left unprocessed and, with
                // substractSource, stay in source.
                if (abortHandle != null && abortHandle.IsAborted)
                {
                    return;
                }

                this.CurrentFile = directory;

                // A missing source directory throws directly rather than through RaiseOrThrow,
                // which ends the whole sync.
                if (!directory.Exists)
                {
                    throw new DirectoryNotFoundException(directory.FullName);
                }

                var dest = destination.GetChildDirectoryInfo(directory.RelativePath);

                if (!dest.Exists)
                {
                    dest.Create();
                }

                cyFile.CopyAttributes(directory, dest);

                if (substractSource)
                {
                    source.Remove(directory);
                }
            }

            foreach (IcyFileInfo sourceFile in source.GetFiles())
            {
                if (abortHandle != null && abortHandle.IsAborted)
                {
                    return;
                }

                this.CurrentFile = sourceFile;

                if (!sourceFile.Exists)
                {
                    throw new FileNotFoundException(sourceFile.FullName);
                }

                var destFile = destination.GetChildFileInfo(sourceFile.RelativePath);

                long[] hashTable = null;
                var blockSize = source.HashSize;
                var id = sourceFile.Id;

                // When the structure holds hashes for this file, their keys become the block
                // hashes passed to SyncFile with HashSize as the block size; otherwise null is
                // passed.
                if (source.IsHashTablePresent(id))
                {
                    hashTable = source.HashTable[id].Keys.ToArray();
                }

                // Gives RetryCount + 1 attempts: RetryCount 2 runs with i = 2, 1 and 0.
                for (var i = RetryCount; i >= 0; i--)
                {
                    var syncCompleted = false;

                    try
                    {
                        SyncFile(sourceFile, destFile, hashTable, blockSize, abortHandle);
                        syncCompleted = true;
                    }
                    catch (FileSyncException ex)
                    {
                        //continues trough the retry and ignores the last error
                        if (i <= 0) //if this is the last loop
                        {
                            RaiseOrThrow(ex);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Other exceptions go to RaiseOrThrow on every attempt; if it returns, the
                        // loop goes on to the next attempt.
                        RaiseOrThrow(ex);
                    }

                    // On abort the destination is deleted even when this attempt completed; on the
                    // last failed attempt it is deleted only if DeleteIncompleteFiles is set.
                    if ((abortHandle.IsAborted || (i <= 0 && !syncCompleted)) && DeleteIncompleteFiles) //aborted or last attempt failed -> clean up the file
                    {
                        try
                        {
                            destFile.GetFileInfo();

                            if (destFile.Exists)
                            {
                                destFile.Delete();
                            }
                        }
                        catch (Exception ex)
                        {
                            RaiseOrThrow(new FileSyncException("Could not delete incomplete file", FileSyncOperation.CleanUp, sourceFile, destination, ex));
                        }
                    }
                    // Stops after success or the final attempt; otherwise AbortHandle.AbortWait
                    // waits before the next try, and the loop also stops if that call returns
                    // true.
                    if (syncCompleted || i <= 0 || AbortHandle.AbortWait(RetryWait, 500, abortHandle)) //do not wait if the loop is completed
                    {
                        break;
                    }
                }

                // The file is removed from source even when every attempt failed and RaiseOrThrow
                // did not throw.
                if (substractSource)
                {
                    source.Remove(sourceFile);
                }
            }
        }



        #endregion
    }
}
