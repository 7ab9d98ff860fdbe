using Oblatix.CyveTor.Server.Services;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Profiling;
using Oblatix.CyveTor.Shared.Teams;
using Oblatix.CyveTor.Shared.Users;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Oblatix.CyveTor.Server.Users;

public partial class UserService : IUserService
{
    public async Task UpdateNameFromActiveDirectory(ServerUser user, CancellationToken cancellationToken)
    {
        using var profiler = Profiler.Task("UserService.UpdateNameFromActiveDirectory");

        var windowsUser = this._windowsUserFinder.FindBySecurityId(user.UserKey);

        // A user not found by security id is left unchanged rather than treated as an error.
        if (windowsUser == null)
        {
            return;
        }

        // The directory lookup is given at most 30 seconds; details may come back null.
        var details = await windowsUser.GetUserDetailsAsync(TimeSpan.FromSeconds(30), cancellationToken);
        var displayName = details?.Name;

        // Skip the save when nothing changed: a missing or unchanged display name and an unchanged
        // username leave the record as is.
        if ((displayName == null || user.DisplayName == displayName) && user.Username == windowsUser.Username)
        {
            return;
        }

        // When the directory returns no name, the stored display name is kept and only the
        // username is refreshed.
        await this._userDatabase.SaveAsync(user.Update(windowsUser.Username, displayName ?? user.DisplayName), cancellationToken).ConfigureAwait(false);
    }

    public async Task RemoveAllUserReferences(int userId, CancellationToken cancellationToken)
    {
        using (Profiler.Task("UserService.RemoveAllUserReferences"))
        {
            await this.DeleteUserTimelinesAsync(userId, cancellationToken).ConfigureAwait(false);

            await this._serverRoleDatabase.RemoveUserFromAllServerRolesAsync(userId, cancellationToken);
            
            // Every team is scanned, but only teams that list the user are rewritten.
            foreach (var team in await this._teamDatabase.GetAllAsync(cancellationToken).ConfigureAwait(false))
            {
                if (team.Members.Any(a => a.UserId == userId) == false)
                {
                    continue;
                }

                await this._teamDatabase.SaveAsync(team.RemoveMember(userId), cancellationToken).ConfigureAwait(false);
            }
            
            await this.DeleteCustomWorkTimeSettingsAsync(userId, cancellationToken).ConfigureAwait(false);
            
            await this._screenshotsDiagnosticsService.DeleteScreenshotsForUserAsync(userId.ToString(), cancellationToken).ConfigureAwait(false);

            // The user record is deleted after its timelines, roles, teams, work-time settings and
            // screenshots.
            await this._userDatabase.DeleteAsync(userId, cancellationToken).ConfigureAwait(false);

            using var globalAppSettingsUpdater = await this._globalAppSettings
                .GetUpdaterAsync(
                    new[]
                    {
                        new SettingsScope("User", userId.ToString())
                    }, 
                    cancellationToken: cancellationToken
                ).ConfigureAwait(false);

            // All root keys under the user's settings scope are deleted, and nothing is stored
            // until the commit below.
            foreach (var key in globalAppSettingsUpdater.GetAllRootKeys())
            {
                globalAppSettingsUpdater.Delete(key);
            }

            await globalAppSettingsUpdater.CommitAsync(cancellationToken).ConfigureAwait(false);
        }
    }
}
