using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.Logging;
using Oblatix.CyveTor.Shared.Profiling;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Users
{
    public partial class UserService : IUserService
    {
        public async Task RemoveAllDeletedUserReferencesAsync(CancellationToken cancellationToken)
        {
            using (Profiler.Task("UserService.RemoveAllDeletedUserReferences"))
            {
                var users = await _userDatabase.GetAsync(UserDatabaseQuery.AllMarkedAsDeleted, cancellationToken)
                    .ConfigureAwait(false);

                // Users are cleared one at a time. A failure stops the loop, leaving later users
                // untouched.
                foreach (var user in users)
                {
                    await RemoveAllUserReferencesAsync(user.UserId, cancellationToken);
                }
            }
        }

        public async Task UpdateNamesFromActiveDirectoryAsync(IEnumerable<ServerUser> users, CancellationToken cancellationToken)
        {
            using (Profiler.Task("UserService.UpdateNamesFromActiveDirectory"))
            {
                foreach (var user in users)
                {
                    await UpdateNameFromActiveDirectoryAsync(user, cancellationToken).ConfigureAwait(false);
                }
            }
        }

        public async Task RenameDuplicateUsernames(CancellationToken cancellationToken)
        {
            using (Profiler.Task("UserService.RenameDuplicateUsernames"))
            {
                var users = await _userDatabase.GetAllUsersAsync(cancellationToken)
                    .ConfigureAwait(false);

                // Only Windows accounts are compared, and names differing only in case count as
                // duplicates. Groups with a single account are dropped.
                var duplicates = users
                    .Where(a => a.UserType == "Windows")
                    .GroupBy(a => a.Username, StringComparer.InvariantCultureIgnoreCase)
                    .ToDictionary(a => a.Key, a => a.ToArray())
                    .Where(a => a.Value.Length > 1);

                foreach (var duplicate in duplicates)
                {
                    var windowsUser = _windowsUserFinder.Find(duplicate.Key);
                    // If the live Windows account's key matches one row, that row keeps the name.
                    // Otherwise the first row in the group does. SingleOrDefault throws if two
                    // rows in a group share that key.
                    var activeUser = windowsUser != null ? duplicate.Value.SingleOrDefault(a => a.UserKey == windowsUser.UserKey) ?? duplicate.Value[0] : duplicate.Value[0];

                    int duplicateCount = 0;
                    // Every account in the group except the one kept is renamed, so the name is
                    // unique afterwards.
                    foreach (var user in duplicate.Value.Where(a => a.UserId != activeUser.UserId))
                    {
                        // Each extra account gets a distinct name: the first becomes "name_old",
                        // then "name_old1", "name_old2", and so on. The counter restarts for each
                        // duplicate group.
                        var newName = user.Username + "_old" + (duplicateCount == 0 ? "" : duplicateCount.ToString());

                        await _userDatabase.SaveAsync(user.Update(newName, user.DisplayName), cancellationToken).ConfigureAwait(false);

                        ApplicationLog.WriteInfo($"User with id {user.UserId} renamed from {user.Username} to {newName}.");
                        ++duplicateCount;
                    }
                }
            }
        }
    }
}
