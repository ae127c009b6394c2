namespace CyClone.Streams
{
    using System.Collections.Generic;
    using System.Threading;

    public static partial class StreamExtensions
    {
        public static SortedList<long, byte[]> GetHashTable(this System.IO.Stream self, int hashBlockSize, HashType hashType)
        {
            return GetHashTable(self, hashBlockSize, hashType, CancellationToken.None);
        }

        /// <summary>
        /// Gets the blocks of <paramref name="source" /> that are missing or different in <paramref name="destination" />.
        /// </summary>
        public static SortedList<long, byte[]> CompareHashTable(this SortedList<long, byte[]> source, SortedList<long, byte[]> destination)
        {
            return CompareHashTable(source, destination, CancellationToken.None);
        }
    }
}
