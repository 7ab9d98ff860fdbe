using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Shared.AsyncHelpers;
using Oblatix.CyveTor.Shared.Timelines;
using Oblatix.CyveTor.Shared.Timelines.ChangeLogs;

namespace Oblatix.CyveTor.Shared.Reporting
{
    /// <summary>
    /// The activity report: each timeline's entities, read from its public change log and kept,
    /// so that a later read only fetches the changes after the last one it has.
    /// </summary>
    public class ReportService
    {
        private const int MaxChangeCount = 1000;

        private readonly ITimelineService _timelineService;
        private readonly AsyncLock _lock = new AsyncLock();
        private readonly Dictionary<string, ReportTimeline> _timelines = new Dictionary<string, ReportTimeline>();

        public ReportService(ITimelineService timelineService)
        {
            _timelineService = timelineService;
        }

        /// <summary>
        /// The timelines that match, caught up with the changes committed to them.
        /// </summary>
        public async Task<ReportTimeline[]> GetTimelinesAsync(Func<Timeline, bool> predicate, CancellationToken cancellationToken)
        {
            var timelines = (await _timelineService.GetTimelinesAsync(cancellationToken).ConfigureAwait(false)).Where(predicate).ToArray();
            using (await _lock.LockAsync(cancellationToken).ConfigureAwait(false))
            {
                foreach (var timeline in timelines)
                {
                    if (!_timelines.TryGetValue(timeline.TimelineKey, out var report))
                        _timelines[timeline.TimelineKey] = report = new ReportTimeline();
                    report.Timeline = timeline;
                    Change[] changes;
                    do
                    {
                        changes = timeline.GetLastChangeId() == null || timeline.GetLastChangeId().Equals(report.LastChangeId)
                            ? new Change[0]
                            : (await _timelineService.GetNewPublicChangesAsync(timeline.TimelineKey, report.LastChangeId, MaxChangeCount, cancellationToken).ConfigureAwait(false)).Changes;
                        report.Apply(changes);
                    } while (changes.Length == MaxChangeCount);
                }
                return timelines.Select(a => _timelines[a.TimelineKey]).ToArray();
            }
        }

        /// <summary>
        /// Returns once the report of the timeline with the publish key has the change with the
        /// given sequence, or when the timeout has passed. The activity report is the only one.
        /// </summary>
        public async Task WaitForReportAsync(string reportName, string publishKey, long changeSequence, TimeSpan timeout, CancellationToken cancellationToken)
        {
            var stopwatch = Stopwatch.StartNew();
            while (!(await GetTimelinesAsync(a => a.PublishKey == publishKey, cancellationToken).ConfigureAwait(false)).Any(a => a.LastChangeId?.Sequence >= changeSequence)
                && stopwatch.Elapsed < timeout)
            {
                await Task.Delay(100, cancellationToken).ConfigureAwait(false);
            }
        }
    }
}
