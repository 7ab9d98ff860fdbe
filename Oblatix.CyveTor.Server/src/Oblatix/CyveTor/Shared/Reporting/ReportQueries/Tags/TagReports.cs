/*
 * Fetches activities for the query's days through AnalyticsService and keeps only those of the
 * requested users. It then builds a grid with one row per key and one column per period.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Server.Handlers.WebSite.Analytics;

namespace Oblatix.CyveTor.Shared.Reporting.ReportQueries.Tags
{
    /// <summary>
    /// Time per tag combination from the tag timelines, totalled by day, week, month or year.
    /// </summary>
    public class TagReports
    {
        private readonly AnalyticsService _analyticsService;

        public TagReports(AnalyticsService analyticsService)
        {
            _analyticsService = analyticsService;
        }

        public async Task<TagReportResult> GetAsync(GetTagsQuery query, CancellationToken cancellationToken)
        {
            // The end bound is midnight after To, so the last day is covered whole. User ids are
            // compared as strings to each activity's user id, and a null list keeps every user.
            var activities = (await _analyticsService.GetActivitiesAsync(query.Query, query.From.StartDateTime(), query.To.AddDays(1).StartDateTime(), cancellationToken).ConfigureAwait(false))
                .Where(a => query.UserIds == null || query.UserIds.Contains(a.UserId.ToString()))
                .ToArray();
            // Columns are only the periods in which some activity starts, in time order, so a
            // period with no activity has no column.
            var periods = activities.Select(a => GetPeriod(a.Start, query.TotalBy)).Distinct().OrderBy(a => a).ToList();
            // Keys are grouped ignoring case, and each row shows the first spelling met.
            var rows = activities.GroupBy(a => a.Key, StringComparer.OrdinalIgnoreCase).ToArray();
            // Each cell sums whole activities by the period of their start, and the total is
            // truncated to whole seconds. An activity that runs past midnight counts entirely in
            // the day it starts.
            return new TagReportResult(
                rows.Select(a => new TagReportRow(a.Key)).ToArray(),
                rows.Select(r => periods.Select(p => (long) r.Where(a => GetPeriod(a.Start, query.TotalBy) == p).Sum(a => (a.End - a.Start).TotalSeconds)).ToArray()).ToArray());
        }

        /// <summary>
        /// Weeks start on Sunday: a Wednesday (DayOfWeek 3) maps back three days. Year is the
        /// fallback for any other value.
        /// </summary>
        private static DateTime GetPeriod(DateTime time, TagReportTotalBy totalBy) => totalBy switch
        {
            TagReportTotalBy.Day => time.Date,
            TagReportTotalBy.Week => time.Date.AddDays(-(int) time.DayOfWeek),
            TagReportTotalBy.Month => new DateTime(time.Year, time.Month, 1),
            _ => new DateTime(time.Year, 1, 1)
        };
    }
}
