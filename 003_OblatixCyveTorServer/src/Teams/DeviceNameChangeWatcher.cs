using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Shared.SystemInformation;
using Oblatix.CyveTor.Shared.Timelines.Diagnostics;

namespace Oblatix.CyveTor.Server.Teams
{
    /// <summary>
    /// Stores the environment a client reports and, when that changes the device's name, moves
    /// the user's team memberships from the old name to the new one. A display name set for the
    /// device keeps it from being renamed.
    /// </summary>
    public class DeviceNameChangeWatcher
    {
        private readonly TimelineEnvironmentDatabase _timelineEnvironmentDatabase;
        private readonly TeamDeviceMemberUpdater _teamDeviceMemberUpdater;

        public DeviceNameChangeWatcher(TimelineEnvironmentDatabase timelineEnvironmentDatabase, TeamDeviceMemberUpdater teamDeviceMemberUpdater)
        {
            _timelineEnvironmentDatabase = timelineEnvironmentDatabase;
            _teamDeviceMemberUpdater = teamDeviceMemberUpdater;
        }

        public async Task SaveEnvironmentAsync(int userId, SystemEnvironment environment, CancellationToken cancellationToken)
        {
            var stored = await _timelineEnvironmentDatabase.GetAsync(environment?.EnvironmentId, cancellationToken).ConfigureAwait(false);
            await _timelineEnvironmentDatabase.SaveAsync(environment, cancellationToken).ConfigureAwait(false);

            if (stored != null)
            {
                await _teamDeviceMemberUpdater.UpdateTeamDeviceMembersAsync(userId, stored.DeviceDisplayName ?? stored.Environment?.DeviceName,
                    stored.DeviceDisplayName ?? environment.DeviceName, cancellationToken).ConfigureAwait(false);
            }
        }
    }
}
