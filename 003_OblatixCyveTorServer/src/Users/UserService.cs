using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.DirectoryServices;
using System.Linq;
using System.Runtime.Versioning;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using Oblatix.CyveTor.Server.DataAccess.Users;
using Oblatix.CyveTor.Server.Handlers.WebSite.Teams.Json;
using Oblatix.CyveTor.Server.Handlers.WebSite.Timelines.Json;
using Oblatix.CyveTor.Server.Handlers.WebSite.Timelines.Query;
using Oblatix.CyveTor.Server.Handlers.WebSite.Users.Diagnostics;
using Oblatix.CyveTor.Server.Handlers.WebSite.Users.Login;
using Oblatix.CyveTor.Server.Handlers.WebSite.Users.Search;
using Oblatix.CyveTor.Server.Screenshots;
using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Server.Security.ServerRoles;
using Oblatix.CyveTor.Server.Security.Tokens;
using Oblatix.CyveTor.Server.Serializing;
using Oblatix.CyveTor.Server.Users.Diagnostics;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.AppSettings.Models;
using Oblatix.CyveTor.Shared.AsyncHelpers;
using Oblatix.CyveTor.Shared.Teams;
using Oblatix.CyveTor.Shared.Timelines;
using Oblatix.CyveTor.Shared.Users;
using Oblatix.CyveTor.Shared.Utilities;

namespace Oblatix.CyveTor.Server.Users
{
	public partial class UserService : IUserService
	{
		public bool CanEditUsers => true;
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

		public async Task DeleteAsync(int userId, CancellationToken cancellationToken)
		{
			// The user row is deleted first, then diagnostic files and cached credentials are
			// cleared; if the database delete throws, files and cache are left as they were.
			await _userDatabase.DeleteAsync(userId, cancellationToken);
			await _screenshotsDiagnosticsService.ClearFolderAsync(userId, cancellationToken);
			CredentialsCache.DeleteAll(userId);
		}

		public async Task RemoveAllDeletedUserReferencesAsync(CancellationToken cancellationToken)
		{
			await _userDatabase.RemoveAllDeletedUserReferencesAsync(cancellationToken);
		}

		private readonly AsyncLockWithKey _getOrCreateUserLock = new AsyncLockWithKey(true);

		[SupportedOSPlatform("windows")]
		public async Task UpdateNamesFromActiveDirectoryAsync(
			IEnumerable<ServerUser> users,
			CancellationToken cancellationToken)
		{
			foreach(var user in users)
			{
				if(user.Source is not AccountManagementUser amUser || !amUser.AccountType.IsActiveDirectory())
					continue;

				var name = _windowsUserFinder.GetInformation(amUser.Sid, out var directoryName);
				// A lookup that yields neither a name nor a directory name leaves stored values
				// untouched; if only one is found, the other is written as null.
				if(name is null && directoryName is null)
					continue;

				// Every sub user of a merged server user gets the same names.
				foreach(var subUser in user.Users)
				{
					await _userDatabase.UpdateNameAndDirectoryNameAsync(
						subUser.UserId,
						name,
						directoryName,
						cancellationToken);
				}
			}
		}

		[SupportedOSPlatform("windows")]
		public async Task RenameDuplicateUsernamesAsync(CancellationToken cancellationToken)
		{
			var allUsers = await _userDatabase.GetAllUsersAsync(cancellationToken);
			// Username and directory name are grouped as a tuple with default equality, so
			// grouping is case-sensitive while the sync check below ignores case.
			var duplicates = allUsers
				.GroupBy(x => (x.Username, x.DirectoryName))
				.Where(x => x.Count() > 1)
				.SelectMany(x => x);

			foreach(var user in duplicates)
			{
				if(user.Source is not AccountManagementUser accountUser)
					continue;

				// Missing values on the source become null, so the update can clear the stored
				// name or directory name.
				var name = accountUser.HasUsername ? accountUser.Username : null;
				var directoryName = accountUser.HasDirectoryName ? accountUser.DirectoryName : null;

				// When the stored names already match the account source, writing them again
				// cannot resolve the duplicate, so the user is skipped.
				if(string.Equals(name, user.Username, StringComparison.InvariantCultureIgnoreCase)
					&& string.Equals(directoryName, user.DirectoryName, StringComparison.InvariantCultureIgnoreCase))
				{
					// Data is in sync, so why are there users with duplicate username/directory name?
					continue;
				}

				await _userDatabase.UpdateNameAndDirectoryNameAsync(
					user.UserId,
					name,
					directoryName,
					cancellationToken);
			}

			var teamUsers = await _userDatabase.GetUsersTeamsAndTopUsersAsync(cancellationToken);
			// Groups team memberships per user and keeps only users that appear in more than one
			// team row.
			var usersWithManyHits = teamUsers.ToLookup(x => x.User.UserId)
				.Select(x => (User: x.First().User, TeamUsers: x.ToList()))
				.Where(x => x.TeamUsers.Count > 1)
				.ToList();

			foreach(var user in usersWithManyHits)
			{
				// Only the membership without a top user is kept; users with no such row, or with
				// several (SingleOrDefault throws then), are not repaired.
				var topLevelUser = user.TeamUsers.SingleOrDefault(x => x.TopUser is null);
				if(topLevelUser is null)
					continue;

				// Removing the kept row from the list leaves exactly the memberships to drop.
				user.TeamUsers.Remove(topLevelUser);

				foreach(var user2 in user.TeamUsers)
				{
					await _userDatabase.RemoveFromTeamAsync(
						user2.TeamId,
						user.User.UserId,
						cancellationToken);
				}
			}
		}

		public async Task<ServerUser[]> GetOrCreateUsersAsync(
			IEnumerable<IUserSource> userSources,
			CancellationToken cancellationToken)
		{
			var tasks = userSources
				.Select(user => GetOrCreateUserAsync(user, cancellationToken))
				.ToList();

			// All lookups run concurrently; the keyed lock still prevents two creations for the
			// same source. Results keep the input order.
			await Task.WhenAll(tasks);

			return tasks
				.Select(x => x.Result.User)
				.ToArray();
		}

		public async Task<GetOrCreateUserResult> GetOrCreateUserAsync(IUserSource userSource, CancellationToken cancellationToken)
		{
			// Fast path without the lock; most calls find an existing user and never wait on the
			// keyed lock.
			var user = await _userDatabase.GetAsync(userSource, cancellationToken);
			if(user is not null)
				return new GetOrCreateUserResult(user);

			// Double-checked creation: the lock is keyed by the user source, so concurrent
			// requests for the same source serialize here, and the lookup is repeated inside so
			// only the first creates the row while later waiters find it.
			using(await _getOrCreateUserLock.AcquireAsync(userSource))
			{
				user = await _userDatabase.GetAsync(userSource, cancellationToken);
				if(user is not null)
					return new GetOrCreateUserResult(user);

				var id = await _userDatabase.CreateUserAsync(userSource, cancellationToken);
				// A newly created user is flagged for import only when the server is not
				// read-only; users found by either lookup never get the flag.
				var needsImport = !_globalAppSettings.IsReadOnly;

				try
				{
					user = (await _userDatabase.GetAsync(
						userId: id,
						cancellationToken: cancellationToken))!;

					return new GetOrCreateUserResult(user, needsImport);
				}
				catch(OperationCanceledException)
				{
					// Cancellation after the user row was created still returns a result, so the
					// caller learns of the new account and its import flag; user here still holds
					// null from the lookup before creation.
					return new GetOrCreateUserResult(user!, needsImport);
				}
			}
		}

		public async Task<ServerUser?> GetAsync(IUserSource userSource, CancellationToken cancellationToken)
		{
			return await _userDatabase.GetAsync(userSource, cancellationToken);
		}

		public async Task<ServerUser?> CreateUserAsync(
			IUserSource user,
			CancellationToken cancellationToken)
		{
			// Creates without the lock or a prior lookup, unlike GetOrCreateUserAsync.
			var userId = await _userDatabase.CreateUserAsync(user, cancellationToken);

			return await _userDatabase.GetAsync(userId, cancellationToken);
		}

		public async Task<ServerUser?> UnlockUserAsync(IUserSource user, CancellationToken cancellationToken)
		{
			var userModel = await _userDatabase.GetAsync(user, cancellationToken);
			if(userModel is null)
				return null;

			// The user is read again after the update so the returned model shows the new lock
			// state.
			await _userDatabase.SetAccountLockStateAsync(userModel.UserId, false, cancellationToken);

			return await _userDatabase.GetAsync(userModel.UserId, cancellationToken);
		}

		public async Task<ServerUser?> LockUserAsync(IUserSource user, CancellationToken cancellationToken)
		{
			var userModel = await _userDatabase.GetAsync(user, cancellationToken);
			if(userModel is null)
				return null;

			await _userDatabase.SetAccountLockStateAsync(userModel.UserId, true, cancellationToken);

			return await _userDatabase.GetAsync(userModel.UserId, cancellationToken);
		}

		public async Task<ServerUser?> ForgetPasswordAsync(
			CyveTorUser cyveTorUser,
			CancellationToken cancellationToken)
		{
			// Storing an empty hash clears the password rather than setting a new one.
			await _userDatabase.SetPasswordAsync(cyveTorUser.UserId, new PasswordHasher.PasswordHash(), cancellationToken);

			var user = await _userDatabase.GetAsync(cyveTorUser.UserId, cancellationToken);
			return user;
		}
	}
}
