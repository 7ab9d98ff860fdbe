using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Shared.Timelines.Caching;
using Oblatix.CyveTor.Shared.Timelines.Diagnostics;

namespace Oblatix.CyveTor.Server.Teams
{
    /// <summary>
    /// When a client reports a changed environment, moves the team memberships of each user with
    /// a timeline on that device from the device's old name to its new one.
    /// </summary>
    public class DeviceNameChangeWatcher
    {
        private readonly ITimelineCache _timelineCache;
        private readonly TeamDeviceMemberUpdater _teamDeviceMemberUpdater;

        public DeviceNameChangeWatcher(TimelineEnvironmentDatabase timelineEnvironmentDatabase, ITimelineCache timelineCache, TeamDeviceMemberUpdater teamDeviceMemberUpdater)
        {
            _timelineCache = timelineCache;
            _teamDeviceMemberUpdater = teamDeviceMemberUpdater;
            timelineEnvironmentDatabase.EnvironmentUpdated += OnEnvironmentUpdatedAsync;
        }

        private async Task OnEnvironmentUpdatedAsync(TimelineEnvironment before, TimelineEnvironment after, CancellationToken cancellationToken)
        {
            var timelines = _timelineCache.Timelines.Where(a => a.EnvironmentId == after.Environment.EnvironmentId).GroupBy(a => a.OwnerId).Select(a => a.First());

            foreach (var timeline in timelines)
            {
                await _teamDeviceMemberUpdater.UpdateTeamDeviceMembersAsync(timeline.OwnerId, timeline.GetDeviceDisplayName(before),
                    timeline.GetDeviceDisplayName(after), cancellationToken).ConfigureAwait(false);
            }
        }
    }
}
