/*
 * Two small collection helpers: one runs an action on each item, the other removes given items
 * from a list.
 */
using System;
using System.Collections.Generic;

namespace Oblatix.CyveTor.Shared.Helpers
{
    public static class EnumerableExtensions
    {
        public static void Each<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (var item in items)
                action(item);
        }

        /// <summary>
        /// List.Remove drops only the first equal item per call, so an item given once removes one
        /// occurrence, and absent items are skipped.
        /// </summary>
        public static void RemoveRange<T>(this List<T> list, IEnumerable<T> items)
        {
            foreach (var item in items)
                list.Remove(item);
        }
    }
}
