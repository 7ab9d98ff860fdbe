namespace Oblatix.CyveTor.Server.Resources.V3
{
    /// <summary>
    /// A batch of changes with the last change id, schema and (optionally) environment the client
    /// expects the timeline to have.
    /// </summary>
    public class V3ChangesPostRequestResource
    {
        public string ExpectedLastChangeId { get; set; }

        public string ExpectedEnvironmentId { get; set; }

        public V3TimelineSchemaResource Schema { get; set; }

        public V3ChangeResource[] Changes { get; set; }
    }
}
