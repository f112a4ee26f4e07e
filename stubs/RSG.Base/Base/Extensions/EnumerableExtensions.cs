// Stand-in for the maker's RSG.Base library: extension methods on sequences and collections.
using System;
using System.Collections.Generic;

namespace RSG.Base.Extensions
{
    public static class EnumerableExtensions
    {
        /// <summary>
        /// Runs the action on every item of the sequence, in order.
        /// </summary>
        public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (T item in items)
            {
                action(item);
            }
        }

        /// <summary>
        /// Adds every item of the sequence to the collection, in order. On an observable collection
        /// each item raises its own change notification.
        /// </summary>
        public static void AddMany<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            foreach (T item in items)
            {
                collection.Add(item);
            }
        }
    }
}
