#nullable enable
using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Server.FileStoring;
using Oblatix.CyveTor.Server.Licensing;
using Oblatix.CyveTor.Server.Users.Mailing;
using Oblatix.CyveTor.Server.WindowsAuth;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.Profiling;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Users
{
    public partial class UserService : IUserService
    {
        public async Task SetMailErrorAsync(int userId, string? mailError, CancellationToken cancellationToken)
        {
            using var _ = Profiler.Task();

            var users = await _userDatabase.GetAsync(UserDatabaseQuery.AllNotMarkedAsDeleted.WithUserIds(userId), cancellationToken).ConfigureAwait(false);

            // SingleOrDefault throws if more than one undeleted user matches the id.
            var user = users.SingleOrDefault();

            if (user == null)
            {
                throw new ArgumentException($"User with id {userId} could not be found.");
            }

            if (user.UserType != "CyveTor")
            {
                throw new InvalidOperationException("Invalid user type");
            }

            // An empty LockSecret is treated as an inactive account, so no mail error is recorded
            // for it.
            if (string.IsNullOrEmpty(user.LockSecret))
            {
                throw new InvalidOperationException("Invalid user active status.");
            }

            user = user.SetMailError(mailError);

            await _userDatabase.SaveAsync(user, cancellationToken).ConfigureAwait(false);
        }

        public async Task<ServerUser?> ResetPasswordHardAsync(CyveTorUser cyveTorUser, CancellationToken cancellationToken)
        {
            using var _ = Profiler.Task();

            // All three values are required; a null or empty one throws before any database
            // access.
            if (string.IsNullOrEmpty(cyveTorUser.Password) || string.IsNullOrEmpty(cyveTorUser.Token) || string.IsNullOrEmpty(cyveTorUser.CookieSecret))
            {
                throw new ArgumentException("ResetPasswordHard arguments are missing.");
            }

            ServerUser[] users = await _userDatabase.GetAsync(UserDatabaseQuery.AllNotMarkedAsDeleted.WithUserTypeAndKey(cyveTorUser.UserType, cyveTorUser.UserKey), cancellationToken).ConfigureAwait(false);

            var user = users.SingleOrDefault();

            // An unknown user type and key yields null rather than an exception, unlike
            // SetMailErrorAsync.
            if (user == null)
            {
                return null;
            }

            var passwordHash = _passwordHasher.HashPassword(cyveTorUser.Password);

            // The token and cookie secret are stored only as hashes, matching how they are stored
            // elsewhere, and the password goes through the password hasher instead.
            var hashedToken = SecretHasher.Hash(cyveTorUser.Token);
            var cookieSecret = SecretHasher.Hash(cyveTorUser.CookieSecret);

            var userWithNewPasswordHash = user.ResetPasswordHard(passwordHash, hashedToken, cookieSecret);

            return await _userDatabase.SaveAsync(userWithNewPasswordHash, cancellationToken).ConfigureAwait(false);
        }

        public async Task RemoveAllExpiredPasswordResetsAsync(CancellationToken cancellationToken)
        {
            using var _ = Profiler.Task();

            ServerUser[] users = await _userDatabase.GetAsync(UserDatabaseQuery.AllNotMarkedAsDeleted, cancellationToken).ConfigureAwait(false);

            // Only users that still hold a reset secret are touched; a reset with no date counts
            // as expired, and one dated more than one day ago (by local time) is removed.
            foreach (var user in users.Where(a => a.PasswordResetSecret != null && (a.PasswordResetDate == null || DateTime.Now.Subtract(a.PasswordResetDate.Value).TotalDays > 1)))
            {
                // Each user is saved separately, so cancellation partway leaves earlier users
                // already cleared.
                await _userDatabase.SaveAsync(user.RemoveResetPassword(), cancellationToken).ConfigureAwait(false);
            }
        }
    }
}
