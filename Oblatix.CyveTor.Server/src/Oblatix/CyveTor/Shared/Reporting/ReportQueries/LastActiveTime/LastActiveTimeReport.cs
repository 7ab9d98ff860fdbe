/*
 * Reads every activity of the query's timelines through AnalyticsService and folds the activities
 * into one entry per user.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Server.Handlers.WebSite.Analytics;

namespace Oblatix.CyveTor.Shared.Reporting.ReportQueries.LastActiveTime
{
    /// <summary>
    /// Each user's first and last activity in the query's timelines.
    /// </summary>
    public class LastActiveTimeReport
    {
        private readonly AnalyticsService _analyticsService;

        public LastActiveTimeReport(AnalyticsService analyticsService)
        {
            _analyticsService = analyticsService;
        }

        public async Task<LastActiveTimeEntry[]> GetAsync(GetLastActiveTimeQuery query, CancellationToken cancellationToken)
        {
            // The range from DateTime.MinValue to MaxValue spans all time. Each user gets the
            // minimum start and the maximum end over their activities, so 9:00–10:00 and
            // 14:00–15:30 give 9:00 and 15:30. A user with no activities gets no entry.
            var activities = await _analyticsService.GetActivitiesAsync(query.Query, DateTime.MinValue, DateTime.MaxValue, cancellationToken).ConfigureAwait(false);
            return activities.GroupBy(a => a.UserId)
                .Select(a => new LastActiveTimeEntry(a.Key, a.Min(b => b.Start), a.Max(b => b.End)))
                .ToArray();
        }
    }
}
