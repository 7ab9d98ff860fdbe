using System.Collections.Generic;
using System.Linq;

namespace Oblatix.CyveTor.Shared.Helpers
{
    public static class BatchExtensions
    {
        /// <summary>
        /// Splits the items into arrays of batchSize items, the last one holding the rest.
        /// </summary>
        public static IEnumerable<T[]> Batch<T>(this IEnumerable<T> items, int batchSize)
        {
            return items.Chunk(batchSize);
        }
    }
}
