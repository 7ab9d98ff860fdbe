/*
 * Pairs the common query, which names the timelines to read, with a calendar unit to group by.
 */
using Oblatix.CyveTor.Shared.Reporting.CommonQueries;

namespace Oblatix.CyveTor.Shared.Reporting.ReportQueries.LastActiveTime
{
    public class GetLastActiveTimeQuery
    {
        public GroupByUnit GroupBy { get; }

        public CommonReportQuery Query { get; }

        public GetLastActiveTimeQuery(GroupByUnit groupBy, CommonReportQuery query)
        {
            GroupBy = groupBy;
            Query = query;
        }
    }
}
