using System;

namespace Oblatix.CyveTor.Shared.DatabaseVersioning
{
    /// <summary>
    /// The highest schema version known to the program that last opened the database.
    /// </summary>
    public class DatabaseLastUseRow
    {
        public int Version { get; set; }

        public DateTime UsedUtcTime { get; set; }
    }
}
