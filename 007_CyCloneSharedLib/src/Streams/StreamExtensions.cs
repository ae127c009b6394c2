/*
 * Hashes streams, either whole or over a byte range, builds tables of per-block checksums and
 * compares two such tables to find the blocks that differ. A FileStream is read and hashed here,
 * while a cyRemoteFileStream is asked to compute its own hash; any other stream type is rejected
 * with NotSupportedException. GetHashTable reads fixed-size blocks through ReadExact, so every key
 * is a block's starting offset. CompareHashTable expects two tables built with the same block size
 * and hash type. Cancellation is checked between reads.
 */
namespace CyClone.Streams
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Security.Cryptography;

    using CoreLib;
    using TransformLib;

    using ICSharpCode.SharpZipLib.Checksum;
    using CoreLib.Diagnostics;
    using System.Threading;
    using System.Threading.Tasks;
    using CyClone.Core;

    public static partial class StreamExtensions
    {
        /// <summary>
        /// For a FileStream, seeks to offset only if the stream is not already there, reads up to
        /// length bytes with a single Read call, hashes the whole buffer and, by default, seeks
        /// back to the position held on entry.
        /// </summary>
        public static string GetMD5Hash(this System.IO.Stream self, long offset, int length, bool restoreOffset = true)
        {
            if (self is FileStream)
            {
                long currentOffset = self.Position;
                if (currentOffset != offset)
                {
                    self.Seek(offset, System.IO.SeekOrigin.Begin);
                }

                byte[] buffer = new byte[length];
                self.Read(buffer, 0, length);

                // When restoreOffset is false, the stream is left where the read ended rather than
                // where the caller had it.
                if (restoreOffset)
                {
                    self.Seek(currentOffset, System.IO.SeekOrigin.Begin);
                }

                return Transformation.CalculateMD5(buffer);
            }
            else if (self is cyRemoteFileStream)
            {
                return ((cyRemoteFileStream)self).GetMD5Hash(offset, length);
            }
            else
                throw new NotSupportedException("Specified stream type is not supported.");
        }

        /// <summary>
        /// Hashes from the stream's current position for a FileStream; a remote stream computes its
        /// own full hash.
        /// </summary>
        public static string GetMD5Hash(this System.IO.Stream self)
        {
            if (self is FileStream)
                return Transformation.CalculateMD5(self);
            else if (self is cyRemoteFileStream)
                return ((cyRemoteFileStream)self).GetMD5Hash();
            else
                throw new NotSupportedException("Specified stream type is not supported.");
        }

        public static SortedList<long, byte[]> GetHashTable(IcyFileInfo fileInfo, int hashBlockSize, HashType hashType, CancellationToken ctoken)
        {
            if (fileInfo == null)
            {
                throw new ArgumentNullException("fileInfo");
            }
            // The block size also serves as the file buffer size, and SequentialScan matches the
            // single front-to-back pass that GetHashTable makes.
            using (var stream = fileInfo.Open(System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read, hashBlockSize, System.IO.FileOptions.SequentialScan))
            {
                return GetHashTable(stream, hashBlockSize, hashType, ctoken);
            }
        }

        /// <summary>
        /// Rewinds to 0 first, so the table covers the whole stream no matter where the caller left
        /// it. For example, with a hashBlockSize of 4096 and a 10000-byte stream, the keys are 0,
        /// 4096 and 8192, and the last entry hashes only 1808 bytes.
        /// </summary>
        public static SortedList<long, byte[]> GetHashTable(this System.IO.Stream self, int hashBlockSize, HashType hashType, CancellationToken ctoken)
        {
            if (self == null)
            {
                throw new ArgumentNullException("self");
            }

            IChecksum checkSumAlgorithm = null;
            MD5CryptoServiceProvider md5 = null;
            // The algorithm is chosen once, so an unsupported type throws before any data is read.
            // Each checksum object is then reused for every block.
            switch (hashType)
            {
                case HashType.Adler32:
                    checkSumAlgorithm = new Adler32();
                    break;
                case HashType.CRC32:
                    checkSumAlgorithm = new Crc32();
                    break;
                case HashType.MD5_0:
                    md5 = new MD5CryptoServiceProvider();
                    break;
                default:
                    throw new NotSupportedException();
            }

            self.Seek(0, System.IO.SeekOrigin.Begin);

            SortedList<long, byte[]> hashTable = new SortedList<long, byte[]>();

            byte[] buffer = new byte[hashBlockSize];
            int read = 0;
            long pointer = 0;
            while ((read = self.ReadExact(buffer, hashBlockSize, ctoken)) > 0)
            {
                ctoken.ThrowIfCancellationRequested();

                byte[] hash = null;
                switch (hashType)
                {
                    case HashType.MD5_0:
                        hash = md5.ComputeHash(buffer, 0, read);
                        break;
                    case HashType.Adler32:
                    case HashType.CRC32:
                        // Reset is required because the checksum accumulates its input; without
                        // it, each value would cover all blocks read so far.
                        checkSumAlgorithm.Reset();
                        checkSumAlgorithm.Update(new ArraySegment<byte>(buffer, 0, read));
                        // BitConverter writes the checksum's bytes in the machine's byte order, so
                        // tables compare correctly only when they are built on machines that share
                        // that order.
                        hash = BitConverter.GetBytes(checkSumAlgorithm.Value);
                        break;
                    default:
                        throw new NotSupportedException();
                }

                hashTable.Add(pointer, hash);
                pointer += read;
            }
            return hashTable;
        }

        /// <summary>
        /// Keeps calling Read until amount bytes are collected or Read returns 0, so a result below
        /// amount means the stream has ended. For example, with amount set to 4096, reads of 3000
        /// and then 1096 bytes return 4096.
        /// </summary>
        public static int ReadExact(this System.IO.Stream self, byte[] buffer, int amount, CancellationToken cToken)
        {
            if (self == null)
            {
                throw new ArgumentNullException("self");
            }
            int result = 0;
            int toRead = amount;
            int totalRead = 0;
            while ((result = self.Read(buffer, totalRead, toRead)) > 0)
            {
                cToken.ThrowIfCancellationRequested();

                totalRead += result;
                toRead -= result;
                if (totalRead == amount)
                    break;
            }
            return totalRead;
        }

        /// <summary>
        /// Returns the source entries whose offset is missing from destination or whose hash bytes
        /// differ, each with the source hash as its value. Offsets that appear only in destination
        /// are ignored.
        /// </summary>
        public static SortedList<long, byte[]> CompareHashTable(SortedList<long, byte[]> source, SortedList<long, byte[]> destination, CancellationToken cToken)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }
            if (destination == null)
            {
                throw new ArgumentNullException("destination");
            }
            SortedList<long, byte[]> changedBlocks = new SortedList<long, byte[]>();

            foreach (var item in source.Keys)
            {
                cToken.ThrowIfCancellationRequested();

                if (destination.ContainsKey(item))
                {
                    byte[] bHash = source[item];
                    byte[] bHashDest = destination[item];
                    if (!ByteExtensions.UnSafeEquals(bHash, bHashDest))
                    {
                        changedBlocks.Add(item, source[item]);
                    }
                }
                else
                {
                    changedBlocks.Add(item, source[item]);
                }
            }
            return changedBlocks;
        }

        /// <summary>
        /// Reads from the current position without rewinding. Each chunk goes to TransformBlock,
        /// and the loop ends only when read is 0, so TransformFinalBlock receives an empty block;
        /// algorithm.Hash is read only after that final call.
        /// </summary>
        public static byte[] CalculateHash(this System.IO.Stream self, HashAlgorithm algorithm, int bufferSize, CancellationToken cToken)
        {
            if (self == null)
            {
                throw new ArgumentNullException("self");
            }
            byte[] buffer = new byte[bufferSize];
            int read = 0;
            while ((read = self.Read(buffer, 0, bufferSize)) > 0)
            {
                cToken.ThrowIfCancellationRequested();

                algorithm.TransformBlock(buffer, 0, read, buffer, 0);
            }
            algorithm.TransformFinalBlock(buffer, 0, read);
            return algorithm.Hash;
        }

        /// <summary>
        /// Runs CalculateHash on a task started with Task.Factory.StartNew; the stream and the
        /// algorithm are used from that task's thread.
        /// </summary>
        public static Task<byte[]> CalculateHashAsync(this System.IO.Stream self, HashAlgorithm algorithm, int bufferSize, CancellationToken cToken)
        {
            return Task.Factory.StartNew<byte[]>(() => { return CalculateHash(self, algorithm, bufferSize, cToken); });
        }
    }
}
