// Stand-in for Microsoft.VisualBasic.Collection of the .NET Framework's Visual Basic runtime (Microsoft.VisualBasic.dll),
// which Mono does not ship: an ordered collection of items with optional keys, compared without regard to case,
// whose positions count from 1. Only the members that ServerQueryLib calls. Compiled into SharedLib.
namespace Microsoft.VisualBasic
{
    using System;
    using System.Collections.Generic;

    public sealed class Collection
    {
        private readonly List<object> items = new List<object>();
        private readonly List<string> keys = new List<string>();

        // Before and After are a key or a 1-based position; without them the item goes to the end.
        public void Add(object Item, string Key = null, object Before = null, object After = null)
        {
            if (Key != null && Contains(Key))
                throw new ArgumentException("Add failed. Duplicate key value supplied.");
            int index = Before != null ? IndexOf(Before) : After != null ? IndexOf(After) + 1 : items.Count;
            items.Insert(index, Item);
            keys.Insert(index, Key);
        }

        public bool Contains(string Key)
        {
            return FindKey(Key) >= 0;
        }

        public object this[string Key]
        {
            get { return items[IndexOf(Key)]; }
        }

        public void Clear()
        {
            items.Clear();
            keys.Clear();
        }

        private int FindKey(string key)
        {
            return keys.FindIndex(k => k != null && string.Equals(k, key, StringComparison.OrdinalIgnoreCase));
        }

        private int IndexOf(object keyOrPosition)
        {
            string key = keyOrPosition as string;
            int index = key != null ? FindKey(key) : Convert.ToInt32(keyOrPosition) - 1;
            if (index < 0 || index >= items.Count)
                throw new ArgumentException("Argument 'Index' is not a valid value.");
            return index;
        }
    }
}
