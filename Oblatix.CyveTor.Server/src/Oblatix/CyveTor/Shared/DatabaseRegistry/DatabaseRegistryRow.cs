/*
 * One Registry row: its key, text value, concurrency timestamp and last write time in UTC.
 */
using System;

namespace Oblatix.CyveTor.Shared.DatabaseRegistry
{
    public class DatabaseRegistryRow
    {
        public string RegistryKey { get; set; }

        public string Value { get; set; }

        public string Timestamp { get; set; }

        public DateTime UpdatedUtcTime { get; set; }
    }
}
