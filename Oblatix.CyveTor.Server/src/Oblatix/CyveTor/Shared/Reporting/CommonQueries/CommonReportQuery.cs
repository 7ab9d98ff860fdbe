namespace Oblatix.CyveTor.Shared.Reporting.CommonQueries
{
    /// <summary>
    /// The timelines a report reads: those of the schemas, owned by the users (all when null).
    /// </summary>
    public class CommonReportQuery
    {
        public string[] SchemaNames { get; }

        public int[] UserIds { get; }

        public CommonReportQuery(string[] schemaNames, int[] userIds)
        {
            SchemaNames = schemaNames;
            UserIds = userIds;
        }
    }
}
