/*
 * Manages server user records. GetOrCreateUserAsync looks up a user from an IUserSource, or
 * creates one, under a per-key async lock. Windows user names are kept in step with the directory.
 * CyveTor users go through the lock, unlock, forgot-password and reset flows; each flow loads the
 * one non-deleted record by type and key, derives a new ServerUser from it and saves that. Secrets
 * are transformed before they are stored: the lock secret with SHA-256, the password with
 * PasswordHasher, the token with SecretProtector, the cookie secret with SecretHasher, and the
 * reset secret reversibly protected. RemoveAllUserReferencesAsync removes a user's timelines,
 * roles, team memberships, custom work time, screenshots, record and user-scoped settings, in that
 * order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Server.Screenshots;
using Oblatix.CyveTor.Server.Security.ServerRoles;
using Oblatix.CyveTor.Server.Settings;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.AsyncHelpers;
using Oblatix.CyveTor.Shared.Logging;
using Oblatix.CyveTor.Shared.Profiling;
using Oblatix.CyveTor.Shared.Teams;
using Oblatix.CyveTor.Shared.Timelines;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Users
{
	public partial class UserService : IUserService
	{
		public bool CanEditUsers => true;
		/// <summary>
		/// Dependencies are set once in the constructor and never reassigned; the only other
		/// instance state is the keyed lock further down.
		/// </summary>
		private readonly IUserDatabase _userDatabase;
		private readonly ServerRoleDatabase _serverRoleDatabase;
		private readonly TeamDatabase _teamDatabase;
		private readonly IWindowsUserFinder _windowsUserFinder;
		private readonly ITimelineService _timelineService;
		private readonly PasswordHasher _passwordHasher;
		private readonly ScreenshotsDiagnosticsService _screenshotsDiagnosticsService;
		private readonly GlobalAppSettings _globalAppSettings;

		public UserService(
			IUserDatabase userDatabase,
			ServerRoleDatabase serverRoleDatabase,
			TeamDatabase teamDatabase,
			IWindowsUserFinder windowsUserFinder,
			ITimelineService timelineService,
			PasswordHasher passwordHasher,
			ScreenshotsDiagnosticsService screenshotsDiagnosticsService,
			GlobalAppSettings globalAppSettings)
		{
			_userDatabase = userDatabase;
			_serverRoleDatabase = serverRoleDatabase;
			_teamDatabase = teamDatabase;
			_windowsUserFinder = windowsUserFinder;
			_timelineService = timelineService;
			_passwordHasher = passwordHasher;
			_screenshotsDiagnosticsService = screenshotsDiagnosticsService;
			_globalAppSettings = globalAppSettings;
		}

		/// <summary>
		/// Deletes the record, then the screenshots stored under the id's decimal string, then any
		/// cached credentials for the id. Unlike RemoveAllUserReferencesAsync, it leaves timelines,
		/// roles, teams and settings alone.
		/// </summary>
		public async Task DeleteAsync(int userId, CancellationToken cancellationToken)
		{
			await _userDatabase.DeleteAsync(userId, cancellationToken);
			await _screenshotsDiagnosticsService.DeleteScreenshotsForUserAsync(userId.ToString(), cancellationToken);
			CredentialsCache.DeleteAll(userId);
		}

        /// <summary>
        /// Runs the full reference removal on every user already marked as deleted, one at a time.
        /// An exception on one user ends the loop, and the remaining users wait for the next run.
        /// </summary>
        public async Task RemoveAllDeletedUserReferencesAsync(CancellationToken cancellationToken)
        {
            using (Profiler.Task("UserService.RemoveAllDeletedUserReferences"))
            {
                var users = await _userDatabase.GetAsync(UserDatabaseQuery.AllMarkedAsDeleted, cancellationToken)
                    .ConfigureAwait(false);

                foreach (var user in users)
                {
                    await RemoveAllUserReferencesAsync(user.UserId, cancellationToken);
                }
            }
        }

		/// <summary>
		/// Keyed by the formatted type-and-key string, so concurrent GetOrCreateUserAsync calls for
		/// the same identity run one after another while different identities don't block each
		/// other.
		/// </summary>
		private readonly AsyncLockWithKey _getOrCreateUserLock = new AsyncLockWithKey(true);

        /// <summary>
        /// Users are updated one at a time, in the order given.
        /// </summary>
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

		[System.Runtime.Versioning.SupportedOSPlatform("windows")]
    public async Task UpdateNameFromActiveDirectoryAsync(ServerUser user, CancellationToken cancellationToken)
    {
        using var profiler = Profiler.Task("UserService.UpdateNameFromActiveDirectory");

        // The stored user key is looked up as a security identifier; a user with no matching
        // Windows account is left unchanged.
        var windowsUser = _windowsUserFinder.FindBySecurityId(user.UserKey);

        if (windowsUser == null)
        {
            return;
        }

        // Waits up to 30 seconds for the details. Null details or a null name keep the stored
        // display name.
        var details = await windowsUser.GetUserDetailsAsync(TimeSpan.FromSeconds(30), cancellationToken);
        var displayName = details?.Name;

        // Skips the save when nothing differs. Example: stored display name "A", directory name
        // null, usernames equal, so it returns. If only the username differs, the new username is
        // saved and "A" is kept.
        if ((displayName == null || user.DisplayName == displayName) && user.Username == windowsUser.Username)
        {
            return;
        }

        await _userDatabase.SaveAsync(user.Update(windowsUser.Username, displayName ?? user.DisplayName), cancellationToken).ConfigureAwait(false);
    }

        public async Task RenameDuplicateUsernamesAsync(CancellationToken cancellationToken)
        {
            using (Profiler.Task("UserService.RenameDuplicateUsernames"))
            {
                var users = await _userDatabase.GetAllUsersAsync(cancellationToken)
                    .ConfigureAwait(false);

                // Only Windows-type users are grouped. Grouping ignores case, so "Bob" and "bob"
                // count as duplicates. Groups with a single member are dropped.
                var duplicates = users
                    .Where(a => a.UserType == "Windows")
                    .GroupBy(a => a.Username, StringComparer.InvariantCultureIgnoreCase)
                    .ToDictionary(a => a.Key, a => a.ToArray())
                    .Where(a => a.Value.Length > 1);

                foreach (var duplicate in duplicates)
                {
                    var windowsUser = _windowsUserFinder.Find(duplicate.Key);
                    // Keeps the record whose key matches the account the directory finds for that
                    // name, otherwise the group's first record. SingleOrDefault throws if two
                    // records in the group share that key.
                    var activeUser = windowsUser != null ? duplicate.Value.SingleOrDefault(a => a.UserKey == windowsUser.UserKey) ?? duplicate.Value[0] : duplicate.Value[0];

                    int duplicateCount = 0;
                    foreach (var user in duplicate.Value.Where(a => a.UserId != activeUser.UserId))
                    {
                        // The suffix counter starts blank. Example: three "bob" records, one kept;
                        // the other two become "bob_old" and then "bob_old1". Each renamed user
                        // keeps its own casing.
                        var newName = user.Username + "_old" + (duplicateCount == 0 ? "" : duplicateCount.ToString());

                        await _userDatabase.SaveAsync(user.Update(newName, user.DisplayName), cancellationToken).ConfigureAwait(false);

                        ApplicationLog.WriteInfo($"User with id {user.UserId} renamed from {user.Username} to {newName}.");
                        ++duplicateCount;
                    }
                }
            }
        }

	/// <summary>
	/// Resolves sources one after another, keeping their order, and drops each result's existed
	/// flag.
	/// </summary>
	public async Task<ServerUser[]> GetOrCreateUsersAsync(IEnumerable<IUserSource> userSources, CancellationToken cancellationToken)
	{
		using(Profiler.Task("UserService.GetOrCreateUsersAsync"))
		{
			var users = new List<ServerUser>();
			foreach(var userSource in userSources)
			{
				var result = await GetOrCreateUserAsync(userSource, cancellationToken).ConfigureAwait(false);
				users.Add(result.ServerUser);
			}

			return users.ToArray();
		}
	}

	public async Task<GetOrCreateUserResult> GetOrCreateUserAsync(IUserSource userSource, CancellationToken cancellationToken)
	{
		using(Profiler.Task("UserService.GetOrCreateUserAsync"))
		{
			// The lock is held across both the lookup and the create, so two calls for the same
			// key through this instance can't both find nothing and insert two records.
			using(await _getOrCreateUserLock.LockAsync(UserTypeAndKey.Format(userSource.UserType, userSource.UserKey), cancellationToken).ConfigureAwait(false))
			{
				ServerUser[] users = await _userDatabase.GetAsync(UserDatabaseQuery.AllNotMarkedAsDeleted.WithUserTypeAndKey(userSource.UserType, userSource.UserKey), cancellationToken).ConfigureAwait(false);
				// SingleOrDefault throws if more than one non-deleted record shares this type and
				// key.
				var user = users.SingleOrDefault();
				if(user == null)
				{
					// An exact type match, so CyveTorUser sources are never created here; they are
					// created through CreateUserAsync instead. A subclass of it wouldn't match.
					if(userSource.GetType() == typeof(CyveTorUser))
						throw new UserNotFoundException();

					using(Profiler.Task("CreateUser"))
					{
						// Waits up to 10 seconds for the details. A null username or name is
						// stored as an empty string.
						UserDetails userDetails = await userSource.GetUserDetailsAsync(TimeSpan.FromSeconds(10), cancellationToken);
						user = ServerUser.CreateNew(
							userSource.UserType,
							userSource.UserKey,
							userSource.Username ?? "",
							userDetails.Name ?? "",
							null,
							null,
							null,
							null,
							null,
							null
						);
						user = await _userDatabase.SaveAsync(user, cancellationToken).ConfigureAwait(false);
					}
					// False marks a newly created user; the true below marks one that already
					// existed.
					return new GetOrCreateUserResult(user, false);
				}
				else if(user.Username != (userSource.Username ?? ""))
				{
					// An existing record gets the source's username, with null treated as empty;
					// the display name is kept.
					user = await _userDatabase.SaveAsync(user.Update(userSource.Username ?? "", user.DisplayName), cancellationToken).ConfigureAwait(false);
				}

				return new GetOrCreateUserResult(user, true);
			}
		}
	}

	/// <summary>
	/// A read-only lookup: no lock, no creation, null when no record exists.
	/// </summary>
	public async Task<ServerUser?> GetAsync(IUserSource userSource, CancellationToken cancellationToken)
	{
		using(Profiler.Task("UserService.GetAsync"))
		{
			ServerUser[] result = await _userDatabase.GetAsync(UserDatabaseQuery.AllNotMarkedAsDeleted.WithUserTypeAndKey(userSource.UserType, userSource.UserKey), cancellationToken).ConfigureAwait(false);
			return result.SingleOrDefault();
		}
	}
	
	public async Task<ServerUser> CreateUserAsync(IUserSource user, CancellationToken cancellationToken)
	{
		using(Profiler.Task("UserService.CreateUserAsync"))
		{
			// The cast throws for sources that aren't CyveTorUser. A lock secret, a username and a
			// valid email are all required.
			var cyveTorUser = (CyveTorUser)user;
			if (string.IsNullOrEmpty(cyveTorUser.LockSecret) || string.IsNullOrEmpty(cyveTorUser.Username) || !cyveTorUser.ValidateEmail()) 
			{
				throw new ArgumentException("CreateUser arguments are invalid or misssing.");
			}
			
			// The SHA-256 of the lock secret stored here is what UnlockUserAsync compares later. A
			// new user therefore has to present the same secret before a password can be set.
			var securedSecret = Crypto.Sha256Hash(cyveTorUser.LockSecret);
			// The user type is fixed to "CyveTor" rather than taken from the source, and the user
			// gets the regular-user role.
			var newUser = ServerUser.CreateNew("CyveTor", cyveTorUser.UserKey, cyveTorUser.Username, 
				cyveTorUser.DisplayName, null, null, null, securedSecret, ServerRole.RegularUser.ServerRoleId, null);
			return await _userDatabase.SaveAsync(newUser, cancellationToken).ConfigureAwait(false);
		}
	}

	/// <summary>
	/// Casts without checking, so a non-CyveTorUser source throws InvalidCastException.
	/// </summary>
	public async Task<ServerUser> LockUserAsync(IUserSource user, CancellationToken cancellationToken)
	{
		using IDisposable disposable = Profiler.Task("UserService.LockUserAsync");
		CyveTorUser cyveTorUser = (CyveTorUser)user;
		// A missing lock secret throws ArgumentException. An unknown user returns null rather than
		// throwing.
		if (!string.IsNullOrEmpty(cyveTorUser.LockSecret))
		{
			ServerUser serverUser = (await _userDatabase.GetAsync(UserDatabaseQuery.AllNotMarkedAsDeleted.WithUserTypeAndKey(cyveTorUser.UserType, cyveTorUser.UserKey), cancellationToken).ConfigureAwait(false)).SingleOrDefault();
			if (serverUser != null)
			{
				// The secret is stored only as its SHA-256, as CreateUserAsync stores it; UnlockUserAsync
				// compares the hash.
				ServerUser lockedUser = serverUser.Lock(Crypto.Sha256Hash(cyveTorUser.LockSecret));
				return await _userDatabase.SaveAsync(lockedUser, cancellationToken).ConfigureAwait(false);
			}
			return null;
		}
		throw new ArgumentException("LockUser arguments are missing.");
	}

	public async Task<ServerUser> UnlockUserAsync(IUserSource user, CancellationToken cancellationToken)
	{
		using IDisposable disposable = Profiler.Task("UserService.UnlockUserAsync");
		CyveTorUser cyveTorUser = (CyveTorUser)user;
		// All four values are required; missing any one throws ArgumentException below.
		if (!string.IsNullOrEmpty(cyveTorUser.LockSecret) && !string.IsNullOrEmpty(cyveTorUser.Password) && !string.IsNullOrEmpty(cyveTorUser.Token) && !string.IsNullOrEmpty(cyveTorUser.CookieSecret))
		{
			// This lookup ignores the caller's token, so only the save can be cancelled.
			ServerUser serverUser = (await _userDatabase.GetAsync(UserDatabaseQuery.AllNotMarkedAsDeleted.WithUserTypeAndKey(cyveTorUser.UserType, cyveTorUser.UserKey), CancellationToken.None).ConfigureAwait(false)).SingleOrDefault();
			// The stored lock secret is a SHA-256 hash, so the given secret is hashed before the
			// ordinal string comparison; a user that was never locked has no lock secret and always
			// gets null here.
			if (serverUser != null && serverUser.LockSecret != null && serverUser.LockSecret == Crypto.Sha256Hash(cyveTorUser.LockSecret))
			{
				// The password is hashed one way and the cookie secret stored as the SHA-256 hash that
				// the cookie check compares; the token is protected, so setup can hand it out.
				string passwordHash = _passwordHasher.HashPassword(cyveTorUser.Password);
				string accessTokenHash = SecretProtector.Protect(cyveTorUser.Token);
				string cookieSecretHash = SecretHasher.Hash(cyveTorUser.CookieSecret);
				// The saved copy carries the three transformed values in place of the lock. A
				// wrong secret or an unknown user returns null.
				ServerUser unlockedUser = serverUser.Unlock(passwordHash, accessTokenHash, cookieSecretHash);
				return await _userDatabase.SaveAsync(unlockedUser, cancellationToken).ConfigureAwait(false);
			}
			return null;
		}
		throw new ArgumentException("UnlockUser arguments are missing.");
	}

	public async Task<ServerUser> ForgetPasswordAsync(CyveTorUser cyveTorUser, CancellationToken cancellationToken)
	{
		using IDisposable disposable = Profiler.Task("UserService.ForgetPasswordAsync");
		// Both a reset secret and a reset date must be present.
		if (!string.IsNullOrEmpty(cyveTorUser.PasswordResetSecret) && cyveTorUser.PasswordResetDate.HasValue)
		{
			ServerUser serverUser = (await _userDatabase.GetAsync(UserDatabaseQuery.AllNotMarkedAsDeleted.WithUserTypeAndKey(cyveTorUser.UserType, cyveTorUser.UserKey), cancellationToken).ConfigureAwait(false)).SingleOrDefault();
			// Only users whose stored lock secret is null or empty get a reset secret; other users
			// and unknown users get null.
			if (serverUser != null && string.IsNullOrEmpty(serverUser.LockSecret))
			{
				// The secret is protected reversibly rather than hashed, because
				// ResetPasswordAsync unprotects it and compares the plain text.
				ServerUser userWithResetSecret = serverUser.ForgetPassword(SecretProtector.Protect(cyveTorUser.PasswordResetSecret), cyveTorUser.PasswordResetDate.Value);
				return await _userDatabase.SaveAsync(userWithResetSecret, cancellationToken).ConfigureAwait(false);
			}
			return null;
		}
		throw new ArgumentException("ForgetPassword arguments are missing.");
	}

	public async Task<ServerUser> ResetPasswordAsync(CyveTorUser cyveTorUser, CancellationToken cancellationToken)
	{
		using IDisposable disposable = Profiler.Task("UserService.ResetPasswordAsync");
		if (!string.IsNullOrEmpty(cyveTorUser.PasswordResetSecret) && !string.IsNullOrEmpty(cyveTorUser.Password) && !string.IsNullOrEmpty(cyveTorUser.Token) && !string.IsNullOrEmpty(cyveTorUser.CookieSecret))
		{
			ServerUser serverUser = (await _userDatabase.GetAsync(UserDatabaseQuery.AllNotMarkedAsDeleted.WithUserTypeAndKey(cyveTorUser.UserType, cyveTorUser.UserKey), cancellationToken).ConfigureAwait(false)).SingleOrDefault();
			// Compares the unprotected stored secret with the given one using ordinal string
			// equality. The reset date isn't checked here; old secrets are cleared by
			// RemoveAllExpiredPasswordResetsAsync.
			if (serverUser != null && serverUser.PasswordResetSecret != null && SecretProtector.Unprotect(serverUser.PasswordResetSecret) == cyveTorUser.PasswordResetSecret)
			{
				// The new credentials are transformed the same way as in UnlockUserAsync.
				string passwordHash = _passwordHasher.HashPassword(cyveTorUser.Password);
				string accessTokenHash = SecretProtector.Protect(cyveTorUser.Token);
				string cookieSecretHash = SecretHasher.Hash(cyveTorUser.CookieSecret);
				ServerUser resetUser = serverUser.ResetPassword(passwordHash, accessTokenHash, cookieSecretHash);
				return await _userDatabase.SaveAsync(resetUser, cancellationToken).ConfigureAwait(false);
			}
			return null;
		}
		throw new ArgumentException("ResetPassword arguments are missing.");
	}

        public async Task SetMailErrorAsync(int userId, string? mailError, CancellationToken cancellationToken)
        {
            // Requires a non-deleted CyveTor user whose lock secret is not null or empty. A
            // missing user throws ArgumentException; a wrong type or missing lock secret throws
            // InvalidOperationException. A null mailError is passed on as is.
            using var _ = Profiler.Task();

            var users = await _userDatabase.GetAsync(UserDatabaseQuery.AllNotMarkedAsDeleted.WithUserIds(userId), cancellationToken).ConfigureAwait(false);

            var user = users.SingleOrDefault();

            if (user == null)
            {
                throw new ArgumentException($"User with id {userId} could not be found.");
            }

            if (user.UserType != "CyveTor")
            {
                throw new InvalidOperationException("Invalid user type");
            }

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

            // Checks no reset secret or lock secret. Any non-deleted user with this type and key
            // gets the new credentials, and an unknown user gives null.
            if (string.IsNullOrEmpty(cyveTorUser.Password) || string.IsNullOrEmpty(cyveTorUser.Token) || string.IsNullOrEmpty(cyveTorUser.CookieSecret))
            {
                throw new ArgumentException("ResetPasswordHard arguments are missing.");
            }

            ServerUser[] users = await _userDatabase.GetAsync(UserDatabaseQuery.AllNotMarkedAsDeleted.WithUserTypeAndKey(cyveTorUser.UserType, cyveTorUser.UserKey), cancellationToken).ConfigureAwait(false);

            var user = users.SingleOrDefault();

            if (user == null)
            {
                return null;
            }

            var passwordHash = _passwordHasher.HashPassword(cyveTorUser.Password);

            // The token is protected and the cookie secret hashed, as elsewhere, and the password
            // goes through the password hasher instead.
            var hashedToken = SecretProtector.Protect(cyveTorUser.Token);
            var cookieSecret = SecretHasher.Hash(cyveTorUser.CookieSecret);

            var userWithNewPasswordHash = user.ResetPasswordHard(passwordHash, hashedToken, cookieSecret);

            return await _userDatabase.SaveAsync(userWithNewPasswordHash, cancellationToken).ConfigureAwait(false);
        }

        public async Task RemoveAllExpiredPasswordResetsAsync(CancellationToken cancellationToken)
        {
            using var _ = Profiler.Task();

            ServerUser[] users = await _userDatabase.GetAsync(UserDatabaseQuery.AllNotMarkedAsDeleted, cancellationToken).ConfigureAwait(false);

            // Clears a reset entry when a secret exists and the date is missing or more than one
            // day before local now. Example: a reset set Monday 10:00 is cleared by the first run
            // after Tuesday 10:00.
            foreach (var user in users.Where(a => a.PasswordResetSecret != null && (a.PasswordResetDate == null || DateTime.Now.Subtract(a.PasswordResetDate.Value).TotalDays > 1)))
            {
                await _userDatabase.SaveAsync(user.RemoveResetPassword(), cancellationToken).ConfigureAwait(false);
            }
        }

    /// <summary>
    /// Steps run in sequence and stop at the first exception, leaving the later steps undone. The
    /// user record is deleted only after its timelines, roles, teams, work time and screenshots.
    /// </summary>
    public async Task RemoveAllUserReferencesAsync(int userId, CancellationToken cancellationToken)
    {
        using (Profiler.Task("UserService.RemoveAllUserReferences"))
        {
            await DeleteUserTimelinesAsync(userId, cancellationToken).ConfigureAwait(false);

            await _serverRoleDatabase.RemoveUserFromAllServerRolesAsync(userId, cancellationToken);
            
            foreach (var team in await _teamDatabase.GetAllAsync(cancellationToken).ConfigureAwait(false))
            {
                // Only teams that contain the user are saved again.
                if (team.Members.Any(a => a.UserId == userId) == false)
                {
                    continue;
                }

                await _teamDatabase.SaveAsync(team.RemoveMember(userId), cancellationToken).ConfigureAwait(false);
            }
            
            await RemoveUserFromCustomWorkTimeAsync(userId, cancellationToken).ConfigureAwait(false);
            
            await _screenshotsDiagnosticsService.DeleteScreenshotsForUserAsync(userId.ToString(), cancellationToken).ConfigureAwait(false);

            await _userDatabase.DeleteAsync(userId, cancellationToken).ConfigureAwait(false);

            // The updater is scoped to ("User", id), so only that user's settings are visible.
            // Every root key is deleted and the changes are committed once, before the updater is
            // disposed.
            using var globalAppSettingsUpdater = await _globalAppSettings
                .GetUpdaterAsync(
                    new[]
                    {
                        new SettingsScope("User", userId.ToString())
                    }, 
                    cancellationToken: cancellationToken
                ).ConfigureAwait(false);

            foreach (var key in globalAppSettingsUpdater.GetAllRootKeys())
            {
                globalAppSettingsUpdater.Delete(key);
            }

            await globalAppSettingsUpdater.CommitAsync(cancellationToken).ConfigureAwait(false);
        }
    }

        public async Task DeleteUserTimelinesAsync(int userId, CancellationToken cancellationToken)
        {
            // Fetches every timeline and keeps those owned by the user; each one is deleted with
            // the reason "DeleteUser".
            var timelines = await _timelineService.GetTimelinesAsync(cancellationToken).ConfigureAwait(false);
            var userTimelines = timelines.Where(a => a.OwnerId == userId);
            foreach (var serverTimeline in userTimelines)
            {
                await _timelineService.DeleteTimelineAsync(serverTimeline.TimelineKey, "DeleteUser", null, cancellationToken).ConfigureAwait(false);
            }
        }

        private async Task RemoveUserFromCustomWorkTimeAsync(int userId, CancellationToken cancellationToken)
        {
            IGlobalAppSettingsSnapshot snapshot = _globalAppSettings.GetSnapshot();

            IGlobalAppSettingsUpdater globalAppSettingsUpdater;

            // With OpenIdConnect authentication and multitenancy enabled, the unscoped updater is
            // used; otherwise the global-scope updater is used.
            if (snapshot.AuthenticationType() == "OpenIdConnect" && snapshot.Get<bool>("multitenancy.enabled"))
            {
                globalAppSettingsUpdater = await _globalAppSettings.GetUpdaterAsync(CancellationToken.None);
            }
            else
            {
                globalAppSettingsUpdater = await _globalAppSettings.GetUpdaterForGlobalScopeAsync(CancellationToken.None);
            }

            using (globalAppSettingsUpdater)
            {
                List<CustomWorkTimeSettings> customWorkTime = globalAppSettingsUpdater.GetWorkTimeCustomWorkTime();

                // Only the entries that belong to this user are removed.
                CustomWorkTimeSettings[] deletedItems = customWorkTime.Where(a => a.OwnerId == userId).ToArray();

                if (deletedItems.Any())
                {
                    // Removes exactly the entries selected above and commits only when at least
                    // one was found.
                    customWorkTime.RemoveAll(deletedItems.Contains);
                    globalAppSettingsUpdater.SetWorkTimeCustomWorkTime(customWorkTime);
                    await globalAppSettingsUpdater.CommitAsync(cancellationToken).ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// Reloads the stored record by type and key and saves a deactivated copy without removing
        /// references. It returns that copy, or null when no non-deleted record exists.
        /// </summary>
        public async Task<ServerUser?> DeleteUserAsync(ServerUser serverUser, CancellationToken cancellationToken)
        {
            ServerUser deletedUser = (await _userDatabase
                .GetAsync(UserDatabaseQuery.AllNotMarkedAsDeleted.WithUserTypeAndKey(serverUser.UserType, serverUser.UserKey), cancellationToken)
                .ConfigureAwait(false))
                .SingleOrDefault()?
                .Deactivate();

            if (deletedUser != null)
            {
                await _userDatabase.SaveAsync(deletedUser, cancellationToken).ConfigureAwait(false);
            }

            return deletedUser;
        }

		public IUserSource CreateUserSource(
			string username,
			string displayName = null,
			string password = null,
			string token = null,
			string cookieSecret = null,
			string lockSecret = null,
			string passwordResetSecret = null
		)
		{
			// Optional arguments that aren't given reach the CyveTorUser constructor as null.
			return new CyveTorUser(username, displayName, password, token, cookieSecret, lockSecret, passwordResetSecret);
		}

		public async Task<ServerUser> DeactivateAsync(ServerUser serverUser, CancellationToken cancellationToken)
		{
			// Saves a deactivated copy of the given record as passed in, without reloading it
			// first as DeleteUserAsync does.
			return await _userDatabase.SaveAsync(serverUser.Deactivate(), cancellationToken).ConfigureAwait(false);
		}
	}
}
