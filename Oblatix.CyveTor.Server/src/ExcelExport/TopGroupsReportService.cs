/*
 * Ranks group names by time spent over a range of days, using the activities AnalyticsService
 * returns. GetCategoriesReportAsync builds a category query for a team and users, then hands it to
 * GetReportAsync. GetReportAsync parses the day strings, reads the activities, keys each one by
 * category or key, and passes them to GetTop, which filters, groups, sums and ranks them.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Server.Handlers.WebSite.Analytics;
using Oblatix.CyveTor.Shared.Reporting;
using Oblatix.CyveTor.Shared.Reporting.CommonQueries;

namespace Oblatix.CyveTor.Server.ExcelExport
{
    /// <summary>
    /// The groups (applications, websites, categories) with the most time in a range of days
    /// (M-d-yyyy, both included), each with its share of the total.
    /// </summary>
    public class TopGroupsReportService
    {
        private readonly AnalyticsService _analyticsService;

        public TopGroupsReportService(AnalyticsService analyticsService)
        {
            _analyticsService = analyticsService;
        }

        /// <summary>
        /// keyFilter keeps only the groups whose name holds it, excludeFilter drops those.
        /// </summary>
        public async Task<TopGroupReportItem[]> GetReportAsync(int reportGroupType, string from, string to, int count, string keyFilter, string excludeFilter, CommonReportQuery query, CancellationToken cancellationToken)
        {
            // The end is midnight after the last day, so that whole day counts; GetActivitiesAsync
            // cuts the activities to this range.
            var activities = await _analyticsService.GetActivitiesAsync(query, ParseDay(from), ParseDay(to).AddDays(1), cancellationToken).ConfigureAwait(false);
            // A Category report keys each activity by its category; every other type keys it by
            // its comma-joined group keys.
            return GetTop(activities.Select(a => (reportGroupType == ReportGroupType.Category ? a.Category : a.Key, (a.End - a.Start).TotalSeconds)).ToArray(), count, keyFilter, excludeFilter);
        }

        public async Task<TopGroupReportItem[]> GetCategoriesReportAsync(string from, string to, int? teamId, string[] userIds, int count, string keyFilter, string excludeFilter, CancellationToken cancellationToken)
        {
            // The single-type overload always narrows the users to userIds.
            var query = await _analyticsService.CreateReportQueryAsync(ReportGroupType.Category, teamId, userIds, cancellationToken).ConfigureAwait(false);
            return await GetReportAsync(ReportGroupType.Category, from, to, count, keyFilter, excludeFilter, query, cancellationToken).ConfigureAwait(false);
        }

        private static TopGroupReportItem[] GetTop((string Key, double Seconds)[] items, int count, string keyFilter, string excludeFilter)
        {
            // The total is taken before filtering, so a share is of all time, not of the kept
            // rows. For example, 3600 of 14400 seconds gives 25. Keys are grouped
            // case-insensitively. Rounding uses banker's rounding, so 12.5 gives 12.
            var total = items.Sum(a => a.Seconds);
            return items
                .Where(a => (keyFilter == null || a.Key.Contains(keyFilter, StringComparison.OrdinalIgnoreCase)) && (excludeFilter == null || !a.Key.Contains(excludeFilter, StringComparison.OrdinalIgnoreCase)))
                .GroupBy(a => a.Key, StringComparer.OrdinalIgnoreCase)
                .Select(a => new TopGroupReportItem(a.Key, (long) a.Sum(b => b.Seconds), (int) Math.Round(a.Sum(b => b.Seconds) / total * 100)))
                .OrderByDescending(a => a.Seconds)
                .Take(count)
                .ToArray();
        }

        /// <summary>
        /// Only M-d-yyyy is accepted; any other form throws a FormatException.
        /// </summary>
        private static DateTime ParseDay(string value) => DateTime.ParseExact(value, "M-d-yyyy", CultureInfo.InvariantCulture);
    }
}
