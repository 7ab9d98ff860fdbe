using System;

namespace Oblatix.CyveTor.Shared.DocumentDb
{
    /// <summary>
    /// The stored columns of a document beside its content.
    /// </summary>
    public class DocumentMetadata
    {
        public string Id { get; set; }

        public string Key { get; set; }

        public string Owner { get; set; }

        public string Timestamp { get; set; }

        public DateTime UpdatedUtcTime { get; set; }
    }
}
