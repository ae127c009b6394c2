namespace CoreLib
{
    using System.Collections;
    using System.Collections.Generic;

    public static class ListExtensions
    {
        /// <summary>
        /// Puts <paramref name="newItem"/> at the place of <paramref name="oldItem"/>; returns false when the old item is not in the list.
        /// </summary>
        public static bool Replace<T>(this IList<T> list, T oldItem, T newItem)
        {
            var index = list.IndexOf(oldItem);
            if (index < 0)
                return false;
            list[index] = newItem;
            return true;
        }

        /// <summary>
        /// Moves the item one place towards the start of the list.
        /// </summary>
        public static void MoveUp<T>(this IList<T> list, T item)
        {
            var index = list.IndexOf(item);
            if (index > 0)
                MoveTo(list, index, index - 1);
        }

        /// <summary>
        /// Moves the item one place towards the end of the list.
        /// </summary>
        public static void MoveDown<T>(this IList<T> list, T item)
        {
            var index = list.IndexOf(item);
            if (index >= 0 && index < list.Count - 1)
                MoveTo(list, index, index + 1);
        }

        public static void MoveUp(this IList list, object item)
        {
            var index = list.IndexOf(item);
            if (index > 0)
            {
                list.RemoveAt(index);
                list.Insert(index - 1, item);
            }
        }

        public static void MoveDown(this IList list, object item)
        {
            var index = list.IndexOf(item);
            if (index >= 0 && index < list.Count - 1)
            {
                list.RemoveAt(index);
                list.Insert(index + 1, item);
            }
        }

        private static void MoveTo<T>(IList<T> list, int index, int other)
        {
            var item = list[index];
            list.RemoveAt(index);
            list.Insert(other, item);
        }
    }
}
