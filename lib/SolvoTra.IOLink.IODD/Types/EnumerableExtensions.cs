namespace SolvoTra.IOLink.IODD.Types
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Collection helpers the program uses on its observable collections.
    /// </summary>
    public static class EnumerableExtensions
    {
        /// <summary>
        /// Runs the action on every item; the sequence is copied first, so the action may
        /// change the collection.
        /// </summary>
        public static void ForAll<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (var item in new List<T>(source)) action(item);
        }

        /// <summary>
        /// True when any item matches; false for a null or empty sequence.
        /// </summary>
        public static bool ExistEx<T>(this IEnumerable<T> source, Func<T, bool> predicate)
        {
            if (source == null) return false;
            foreach (var item in source)
            {
                if (predicate(item)) return true;
            }
            return false;
        }

        /// <summary>
        /// Puts newItem in oldItem's place; false when oldItem is not in the list.
        /// </summary>
        public static bool ReplaceItem<T>(this IList<T> list, T oldItem, T newItem)
        {
            int index = list.IndexOf(oldItem);
            if (index < 0) return false;
            list[index] = newItem;
            return true;
        }
    }
}
