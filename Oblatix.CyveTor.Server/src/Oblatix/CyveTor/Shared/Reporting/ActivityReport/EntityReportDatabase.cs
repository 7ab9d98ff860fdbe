/*
 * Both queries load every timeline whose publish key equals the given one through ReportService.
 * They then filter that timeline's entities in memory.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Oblatix.CyveTor.Shared.Reporting.ActivityReport
{
    /// <summary>
    /// The group lists and groups of the timelines with a publish key.
    /// </summary>
    public class EntityReportDatabase
    {
        private readonly ReportService _reportService;

        public EntityReportDatabase(ReportService reportService)
        {
            _reportService = reportService;
        }

        /// <summary>
        /// The group lists whose key is one of the keys, ignoring case.
        /// </summary>
        public async Task<ReportGroupList[]> GetGroupListsAsync(string publishKey, string[] keys, CancellationToken cancellationToken)
        {
            // Each group list is built together with its own timeline, because its key comes from
            // the group keys of that timeline. Keys match ignoring case, so keys ["work"] finds a
            // list keyed "Work".
            var timelines = await _reportService.GetTimelinesAsync(a => a.PublishKey == publishKey, cancellationToken).ConfigureAwait(false);
            return timelines.SelectMany(t => t.Get("groupList").Select(a => new ReportGroupList(a, t)))
                .Where(a => keys.Contains(a.Key, StringComparer.OrdinalIgnoreCase))
                .ToArray();
        }

        public async Task<ReportGroup[]> GetGroupsAsync(string publishKey, int[] groupIds, CancellationToken cancellationToken)
        {
            var timelines = await _reportService.GetTimelinesAsync(a => a.PublishKey == publishKey, cancellationToken).ConfigureAwait(false);
            // Group ids are matched across all loaded timelines, so the same id in two timelines
            // yields two groups.
            return timelines.SelectMany(t => t.Get("group")).Where(a => groupIds.Contains(a.EntityId)).Select(a => new ReportGroup(a)).ToArray();
        }
    }
}
