namespace Oblatix.CyveTor.Shared.DocumentDb
{
    /// <summary>
    /// A document's id and its stored timestamp, read without the content.
    /// </summary>
    public class DocumentTimestamp
    {
        public string Id { get; }

        public string Timestamp { get; }

        public DocumentTimestamp(string id, string timestamp)
        {
            Id = id;
            Timestamp = timestamp;
        }
    }
}
