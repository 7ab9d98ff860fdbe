using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Server.Settings;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Users;
using WorkTimeCustomWorkTime = Oblatix.CyveTor.Server.Settings.CustomWorkTimeSettings;

namespace Oblatix.CyveTor.Server.Users
{
    public partial class UserService : IUserService
    {
        /// <summary>
        /// Deletes every timeline whose owner is this user id; the account record itself is left as
        /// it is.
        /// </summary>
        public async Task DeleteUserAsync(int userId, CancellationToken cancellationToken)
        {
            var timelines = await _timelineService.GetTimelinesAsync(cancellationToken).ConfigureAwait(false);
            // Lazy filter over the fetched list, so an unknown user id simply deletes nothing.
            var userTimelines = timelines.Where(a => a.OwnerId == userId);
            foreach (var serverTimeline in userTimelines)
            {
                await _timelineService.DeleteTimelineAsync(serverTimeline.TimelineKey, "DeleteUser", null, cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Removes custom work-time entries from the settings and commits only when at least one
        /// entry was removed.
        /// </summary>
        private async Task RemoveUserFromCustomWorkDaysAsync(int userId, CancellationToken cancellationToken)
        {
            IGlobalAppSettingsSnapshot globalAppSettings = _globalAppSettings.GetSnapshot();

            IGlobalAppSettingsUpdater globalAppSettingsUpdater;

            // With OpenID Connect and multitenancy on, the updater is taken from the current
            // scope; otherwise the global scope is edited.
            if (globalAppSettings.AuthenticationType() == "OpenIdConnect" && globalAppSettings.Get<bool>("multitenancy.enabled"))
            {
                globalAppSettingsUpdater = await _globalAppSettings.GetUpdaterAsync(CancellationToken.None);
            }
            else
            {
                globalAppSettingsUpdater = await _globalAppSettings.GetUpdaterForGlobalScopeAsync(CancellationToken.None);
            }

            using (globalAppSettingsUpdater)
            {
                List<WorkTimeCustomWorkTime> customWorkTime = globalAppSettingsUpdater.GetWorkTimeCustomWorkTime();

                // This selects every entry that has any user key, not only entries naming userId,
                // which is never read here.
                WorkTimeCustomWorkTime[] deletedItems = customWorkTime.Where(a => a.UserKeys.Count > 0).ToArray();

                if (deletedItems.Any())
                {
                    // The items come from this same list, so reference equality matches them
                    // exactly.
                    customWorkTime.RemoveRange(deletedItems);
                    globalAppSettingsUpdater.SetWorkTimeCustomWorkTime(customWorkTime);
                    await globalAppSettingsUpdater.CommitAsync(cancellationToken).ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// Only a user not already marked as deleted is found; a repeat call returns null and saves
        /// nothing.
        /// </summary>
        public async Task<ServerUser?> DeleteUserAsync(ServerUser serverUser, CancellationToken cancellationToken)
        {
            // SingleOrDefault throws if more than one active user shares the type and key.
            ServerUser deletedUser = (await _userDatabase
                .GetAsync(UserDatabaseQuery.AllNotMarkedAsDeleted.WithUserTypeAndKey(serverUser.UserType, serverUser.UserKey), cancellationToken)
                .ConfigureAwait(false))
                .SingleOrDefault()?
                .Deactivate();

            if (deletedUser != null)
            {
                // Deactivate returns the changed user, which has to be saved to persist it.
                await _userDatabase.SaveAsync(deletedUser, cancellationToken).ConfigureAwait(false);
            }

            return deletedUser;
        }
    }
}
