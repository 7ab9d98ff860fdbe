using System.Collections.Generic;
using System.Linq;

namespace Oblatix.CyveTor.Shared.Helpers
{
    public static class EquivalenceExtensions
    {
        /// <summary>
        /// True when both hold the same items the same number of times, in any order.
        /// </summary>
        public static bool IsEquivalentTo<T>(this IEnumerable<T> items, IEnumerable<T> others)
        {
            var counts = items.GroupBy(a => a).ToDictionary(a => a.Key, a => a.Count());
            var otherCounts = others.GroupBy(a => a).ToDictionary(a => a.Key, a => a.Count());
            return counts.Count == otherCounts.Count && counts.All(a => otherCounts.TryGetValue(a.Key, out var count) && count == a.Value);
        }
    }
}
