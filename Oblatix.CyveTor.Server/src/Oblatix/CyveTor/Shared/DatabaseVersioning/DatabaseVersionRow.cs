using System;

namespace Oblatix.CyveTor.Shared.DatabaseVersioning
{
    /// <summary>
    /// The schema version the database was last upgraded to.
    /// </summary>
    public class DatabaseVersionRow
    {
        public int Version { get; set; }

        public DateTime UpdatedUtcTime { get; set; }
    }
}
