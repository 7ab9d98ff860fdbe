/*
 * Manages server users. It builds user sources from a username plus optional secrets, and gets or
 * creates users one at a time or in batches. It locks, unlocks, deactivates and deletes users, and
 * runs the forgotten-password and reset flows. It also does housekeeping: clearing expired
 * password resets, removing references to deleted users, renaming duplicate usernames, refreshing
 * names from Active Directory and recording mail errors.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Users;

public interface IUserService
{
	bool CanEditUsers { get; }

	/// <summary>
	/// Every argument after username is optional and defaults to null.
	/// </summary>
	IUserSource CreateUserSource(string username, string? displayName = null, string? password = null, string? token = null, string? cookieSecret = null, string? lockSecret = null, string? passwordResetSecret = null);

	Task DeleteAsync(int userId, CancellationToken cancellationToken);

	Task RemoveAllDeletedUserReferencesAsync(CancellationToken cancellationToken);

	Task UpdateNamesFromActiveDirectoryAsync(IEnumerable<ServerUser> users, CancellationToken cancellationToken);

	Task RenameDuplicateUsernamesAsync(CancellationToken cancellationToken);

	/// <summary>
	/// Batch form of GetOrCreateUserAsync, returning its result as an array of ServerUser.
	/// </summary>
	Task<ServerUser[]> GetOrCreateUsersAsync(IEnumerable<IUserSource> user, CancellationToken cancellationToken);

	Task<GetOrCreateUserResult> GetOrCreateUserAsync(IUserSource user, CancellationToken cancellationToken);

	Task<ServerUser> CreateUserAsync(IUserSource cyvetorUser, CancellationToken cancellationToken);

	Task<ServerUser> UnlockUserAsync(IUserSource user, CancellationToken cancellationToken);

	Task<ServerUser> LockUserAsync(IUserSource user, CancellationToken cancellationToken);

	Task<ServerUser> ForgetPasswordAsync(CyveTorUser cyveTorUser, CancellationToken cancellationToken);

	Task<ServerUser> ResetPasswordAsync(CyveTorUser cyveTorUser, CancellationToken cancellationToken);

	Task<ServerUser> ResetPasswordHardAsync(CyveTorUser cyveTorUser, CancellationToken cancellationToken);

	/// <summary>
	/// The result is nullable, so callers must handle the case where no user is returned.
	/// </summary>
	Task<ServerUser?> GetAsync(IUserSource user, CancellationToken cancellationToken);

	Task SetMailErrorAsync(int userId, string? mailError, CancellationToken cancellationToken);

	Task RemoveAllExpiredPasswordResetsAsync(CancellationToken cancellationToken);

	Task<ServerUser> DeactivateAsync(ServerUser serverUser, CancellationToken cancellationToken);
}
