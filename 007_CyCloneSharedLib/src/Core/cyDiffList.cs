/*
 * Records, per integer file id, which FileInfoLevel flags differ, and keeps three side collections
 * next to those flags: per-file sorted lists of Int64 keys to byte arrays, per-file length
 * differences, and a list of extra file system entries. The base dictionary is the primary record,
 * because SetLengthDifference only accepts ids already present in it. The side collections are
 * created lazily by their getters. Custom serialization writes them next to the base dictionary
 * data, and the deserialization constructor reads them back under the same names.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace CyClone.Core
{
    [Serializable,DataContract]
    public class cyDiffList<TKey,TValue> : Dictionary<Int32, FileInfoLevel>, ISerializable, IcyDiffList
    {
        private SortedList<Int32, SortedList<Int64, Byte[]>> hashDiffList;
        private Dictionary<Int32, Int64> lengths;
        private List<IcyFileSystemInfo> extras;
        public cyDiffList()
        {

        }

        /// <summary>
        /// Called during deserialization. The base call restores the flag entries, and the three
        /// names read here must match the keys written by GetObjectData.
        /// </summary>
        public cyDiffList(SerializationInfo info, StreamingContext context)
            :base(info,context)
        {
            this.HashDiffList = (SortedList<Int32, SortedList<Int64, Byte[]>>)info.GetValue("HashDiffList", typeof(SortedList<Int32, SortedList<Int64, Byte[]>>));
            this.Lengths = (Dictionary<Int32, Int64>)info.GetValue("Lengths", typeof(Dictionary<Int32, Int64>));
            this.Extras = (List<IcyFileSystemInfo>)info.GetValue("Extras", typeof(List<IcyFileSystemInfo>));
        }

        public SortedList<Int32,SortedList<Int64,Byte[]>> HashDiffList
        {
            get
            {
                // A collection never touched is serialized as null. Creating it on first read
                // means callers never see null, even after deserialization.
                if(hashDiffList == null)
                {
                    hashDiffList = new SortedList<Int32, SortedList<Int64, Byte[]>>();
                }
                return hashDiffList;
            }
            protected set { hashDiffList = value; } 
        }

        public List<IcyFileSystemInfo> Extras
        {
            get
            {
                if (extras == null)
                {
                    extras = new List<IcyFileSystemInfo>();
                }
                return extras;
            }
            protected set { extras = value; }
        }

        public Dictionary<Int32, Int64> Lengths
        {
            get
            {
                if (lengths == null)
                {
                    lengths = new Dictionary<Int32, Int64>();
                }
                return lengths;
            }
            protected set { lengths = value; }
        }

        /// <summary>
        /// Counts only the flag entries, so hash, length or extra data alone still leaves the list
        /// empty.
        /// </summary>
        public Boolean IsEmpty
        {
            get { return Count <= 0; }
        }


        /// <summary>
        /// The dictionary's own data is written first. The fields are written rather than the
        /// properties, so an unused collection is stored as null instead of as an empty instance.
        /// </summary>
        void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("HashDiffList", hashDiffList);
            info.AddValue("Lengths", lengths);
            info.AddValue("Extras", extras);
        }

        /// <summary>
        /// An id with no recorded length returns 0, the same value as a recorded zero difference.
        /// </summary>
        public Int64 GetDiffLength(Int32 fileId)
        {
            if (!Lengths.ContainsKey(fileId))
                return 0;
            return Lengths[fileId];
            
        }

        /// <summary>
        /// The id must already have a flag entry, or KeyNotFoundException is thrown. A second call
        /// for the same id overwrites the earlier difference.
        /// </summary>
        internal void SetLengthDifference(Int32 fileId, Int64 difference)
        {
            if (ContainsKey(fileId))
            {
                if (Lengths.ContainsKey(fileId))
                {
                    Lengths[fileId] = difference;
                }
                else
                    Lengths.Add(fileId, difference);
                return;
            }
            throw new KeyNotFoundException("Specified file id not present.");
        }

        public Boolean IsAttributesDiff(Int32 fileId)
        {
            return ContainsKey(fileId) && this[fileId].HasFlag(FileInfoLevel.Attributes);
        }

        public Boolean IsTimeDiff(Int32 fileId)
        {
            // True when any one of the three time flags is set. For example, an entry holding only
            // Modified counts as a time difference.
            return ContainsKey(fileId) && ((this[fileId].HasFlag(FileInfoLevel.TimeLastAccess) || this[fileId].HasFlag(FileInfoLevel.Modified) || this[fileId].HasFlag(FileInfoLevel.TimeCreated)));
        }

        public Boolean IsMissingDiff(Int32 fileId)
        {
            return ContainsKey(fileId) && this[fileId].HasFlag(FileInfoLevel.MissingInfo);
        }
    }
}
