using Oblatix.CyveTor.Shared.Reporting.CommonQueries;

namespace Oblatix.CyveTor.Shared.Reporting.ReportQueries.Tags
{
    /// <summary>
    /// Tag time from the first to the last day; the tag filters are left null for all tags.
    /// </summary>
    public class GetTagsQuery
    {
        public Date From { get; }

        public Date To { get; }

        public string[] IncludeTags { get; }

        public string[] ExcludeTags { get; }

        public string[] UserIds { get; }

        public TagReportTotalBy TotalBy { get; }

        public int? DayStartShift { get; }

        public CommonReportQuery Query { get; }

        public GetTagsQuery(Date from, Date to, string[] includeTags, string[] excludeTags, string[] userIds, TagReportTotalBy totalBy, int? dayStartShift, CommonReportQuery query)
        {
            From = from;
            To = to;
            IncludeTags = includeTags;
            ExcludeTags = excludeTags;
            UserIds = userIds;
            TotalBy = totalBy;
            DayStartShift = dayStartShift;
            Query = query;
        }
    }
}
