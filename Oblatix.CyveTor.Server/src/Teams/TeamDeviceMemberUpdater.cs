/*
 * Rewrites team memberships when one user's device is renamed. Under one async lock, it loads all
 * timeline environments and checks whether any cached timeline of that user still shows the old
 * device name. It then rebuilds each team's member list and saves only the teams whose list
 * changed.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Shared.AsyncHelpers;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.Teams;
using Oblatix.CyveTor.Shared.Timelines.Caching;
using Oblatix.CyveTor.Shared.Timelines.Diagnostics;

namespace Oblatix.CyveTor.Server.Teams
{
    public class TeamDeviceMemberUpdater
    {
        private readonly TeamDatabase _teamDatabase;
        private readonly TimelineEnvironmentDatabase _timelineEnvironmentDatabase;
        private readonly ITimelineCache _timelineCache;

        private readonly AsyncLock _asyncLock = new AsyncLock();

        public TeamDeviceMemberUpdater(TeamDatabase teamDatabase, TimelineEnvironmentDatabase timelineEnvironmentDatabase, ITimelineCache timelineCache)
        {
            _teamDatabase = teamDatabase;
            _timelineEnvironmentDatabase = timelineEnvironmentDatabase;
            _timelineCache = timelineCache;
        }

        public async Task UpdateTeamDeviceMembersAsync(int userId, string oldDeviceName, string newDeviceName, CancellationToken cancellationToken)
        {
            // There is nothing to do when either name is null or the names differ only by case,
            // since every comparison here ignores case.
            if (oldDeviceName == null || newDeviceName == null || oldDeviceName.EqualsIgnoringCase(newDeviceName))
            {
                return;
            }

            using (await _asyncLock.LockAsync(cancellationToken).ConfigureAwait(false))
            {
                var timelineEnvironmentsDic = (await _timelineEnvironmentDatabase.GetAllAsync(cancellationToken).ConfigureAwait(false)).ToDictionary(a => a.Environment.EnvironmentId);
                // If another timeline of the user still shows the old name, the old membership is
                // kept next to the new one; otherwise it is replaced. Timelines whose environment
                // is not in the database are skipped.
                var oldDeviceNameExists = _timelineCache.Timelines.Any(a => a.OwnerId == userId && timelineEnvironmentsDic.ContainsKey(a.EnvironmentId) && oldDeviceName.EqualsIgnoringCase(a.GetDeviceDisplayName(timelineEnvironmentsDic[a.EnvironmentId])));

                foreach (var team in await _teamDatabase.GetAllAsync(cancellationToken).ConfigureAwait(false))
                {
                    var oldTeamMembers = team.Members;
                    var newTeamMembers = GetNewTeamMembers(oldTeamMembers, userId, oldDeviceName, newDeviceName, oldDeviceNameExists).ToArray();

                    if (!team.Members.IsEquivalentTo(newTeamMembers))
                    {
                        await _teamDatabase.SaveAsync(team.SetMembers(newTeamMembers), cancellationToken).ConfigureAwait(false);
                    }
                }
            }
        }

        /// <summary>
        /// Streams the members in their order and drops the user's old-name entries only when
        /// oldDeviceNameExists is false. It appends one member for the new name if an old-name
        /// entry was found and no new-name entry exists. Example: with members (5,"PC-A") and
        /// (7,"X"), renaming PC-A to PC-B for user 5 with no PC-A timeline left yields (7,"X"),
        /// (5,"PC-B").
        /// </summary>
        private IEnumerable<TeamMember> GetNewTeamMembers(IEnumerable<TeamMember> oldTeamMembers, int userId, string oldDeviceName, string newDeviceName, bool oldDeviceNameExists)
        {
            var oldDeviceNameFound = false;
            var newDeviceNameFound = false;

            foreach (var teamMember in oldTeamMembers)
            {
                if (teamMember.UserId == userId)
                {
                    if (oldDeviceName.EqualsIgnoringCase(teamMember.DeviceName))
                    {
                        oldDeviceNameFound = true;

                        if (!oldDeviceNameExists)
                        {
                            continue;
                        }
                    }

                    if (newDeviceName.EqualsIgnoringCase(teamMember.DeviceName))
                    {
                        newDeviceNameFound = true;
                    }
                }

                yield return teamMember;
            }

            // Both flags are final only after the loop, so the added member always comes last.
            if (oldDeviceNameFound && !newDeviceNameFound)
            {
                yield return new TeamMember(userId, newDeviceName);
            }
        }
    }
}
