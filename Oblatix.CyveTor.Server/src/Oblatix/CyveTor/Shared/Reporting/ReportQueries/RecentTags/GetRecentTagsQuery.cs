namespace Oblatix.CyveTor.Shared.Reporting.ReportQueries.RecentTags
{
    /// <summary>
    /// The recent tags of the timelines with the publish keys; the server's tag combinations
    /// travel with the query for the caller's view.
    /// </summary>
    public class GetRecentTagsQuery
    {
        public string[] PublishKeys { get; }

        public string[] ServerTags { get; }

        public GetRecentTagsQuery(string[] publishKeys, string[] serverTags)
        {
            PublishKeys = publishKeys;
            ServerTags = serverTags;
        }
    }
}
