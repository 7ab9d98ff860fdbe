/*
 * Loads the timelines whose publish key is among the query's through ReportService and walks their
 * activity entities. Each activity is resolved to its group list and group keys within its own
 * timeline.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Oblatix.CyveTor.Shared.Reporting.ReportQueries.RecentTags
{
    /// <summary>
    /// Each tag combination of the timelines' activities once (ignoring case), with the notes and
    /// change sequence of its most recently changed activity, newest first.
    /// </summary>
    public class RecentTagsReport
    {
        private readonly ReportService _reportService;

        public RecentTagsReport(ReportService reportService)
        {
            _reportService = reportService;
        }

        public async Task<RecentTag[]> GetAsync(GetRecentTagsQuery query, CancellationToken cancellationToken)
        {
            var timelines = await _reportService.GetTimelinesAsync(a => query.PublishKeys.Contains(a.PublishKey), cancellationToken).ConfigureAwait(false);
            // An activity without a groupListId looks up id 0. Activities whose group list is not
            // found, or whose combined key is empty, are dropped. Per key, ignoring case, the
            // activity with the highest change sequence wins, so "Work" at 12 and "work" at 15
            // keep the one at 15. Results are then ordered by that sequence, newest first, and the
            // long sequence is cast to int.
            return timelines
                .SelectMany(t => t.Get("activity").Select(a => new { Activity = a, GroupList = t.Get("groupList", a.Get<int?>("groupListId") ?? 0), Timeline = t }))
                .Where(a => a.GroupList != null)
                .Select(a => new { a.Activity, GroupList = new ReportGroupList(a.GroupList, a.Timeline), a.Timeline })
                .Where(a => a.GroupList.Key.Length > 0)
                .GroupBy(a => a.GroupList.Key, StringComparer.OrdinalIgnoreCase)
                .Select(a => a.OrderByDescending(c => c.Activity.ChangeSequence).First())
                .OrderByDescending(a => a.Activity.ChangeSequence)
                .Select(a => new RecentTag(a.GroupList.GroupIds.Select(c => a.Timeline.Get("group", c)?.Get<string>("key")).Where(c => c != null).ToArray(),
                    a.GroupList.Key, a.Activity.Get<string>("notes"), (int)a.Activity.ChangeSequence))
                .ToArray();
        }
    }
}
