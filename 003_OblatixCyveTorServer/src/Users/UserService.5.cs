using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Server.Utilities.Security;
using Oblatix.CyveTor.Shared.Profiling;
using Oblatix.CyveTor.Shared.Users;
namespace Oblatix.CyveTor.Server.Users;
public partial class UserService : IUserService
{
	/// <summary>
	/// Casts without checking, so a non-CyveTorUser source throws InvalidCastException.
	/// </summary>
	public async Task<ServerUser> LockUserAsync(IUserSource user, CancellationToken cancellationToken)
	{
		using IDisposable disposable = Profiler.Task("UserService.LockUserAsync");
		CyveTorUser cyveTorUser = (CyveTorUser)user;
		if (!string.IsNullOrEmpty(cyveTorUser.LockSecret))
		{
			// SingleOrDefault throws if more than one undeleted user shares the type and key, so
			// the pair must stay unique among undeleted users.
			ServerUser serverUser = (await _userDatabase.GetAsync(UserDatabaseQuery.AllNotMarkedAsDeleted.WithUserTypeAndKey(cyveTorUser.UserType, cyveTorUser.UserKey), cancellationToken).ConfigureAwait(continueOnCapturedContext: false)).SingleOrDefault();
			if (serverUser != null)
			{
				// The secret is stored only in protected form; the same form is read back by
				// UnlockUserAsync.
				ServerUser lockedUser = serverUser.Lock(SecretProtector.Protect(cyveTorUser.LockSecret));
				return await _userDatabase.SaveAsync(lockedUser, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
			}
			// An unknown or deleted user yields null rather than an exception, so callers must
			// treat null as "not found".
			return null;
		}
		// Reached only when the lock secret is null or empty.
		throw new ArgumentException("LockUser arguments are missing.");
	}

	public async Task<ServerUser> UnlockUserAsync(IUserSource user, CancellationToken cancellationToken)
	{
		using IDisposable disposable = Profiler.Task("UserService.UnlockUserAsync");
		CyveTorUser cyveTorUser = (CyveTorUser)user;
		if (!string.IsNullOrEmpty(cyveTorUser.LockSecret) && !string.IsNullOrEmpty(cyveTorUser.Password) && !string.IsNullOrEmpty(cyveTorUser.Token) && !string.IsNullOrEmpty(cyveTorUser.CookieSecret))
		{
			// This lookup ignores the caller's token and always runs to completion, while the save
			// below still honours cancellation.
			ServerUser serverUser = (await _userDatabase.GetAsync(UserDatabaseQuery.AllNotMarkedAsDeleted.WithUserTypeAndKey(cyveTorUser.UserType, cyveTorUser.UserKey), CancellationToken.None).ConfigureAwait(continueOnCapturedContext: false)).SingleOrDefault();
			// The stored lock secret is held protected, so it is unprotected before the ordinal
			// string comparison; a user that was never locked has no lock secret and always gets
			// null here.
			if (serverUser != null && serverUser.LockSecret != null && SecretProtector.Unprotect(serverUser.LockSecret) == cyveTorUser.LockSecret)
			{
				// The password is hashed one way, while the token and cookie secret are protected
				// so they can be unprotected and compared later.
				string passwordHash = _passwordHasher.HashPassword(cyveTorUser.Password);
				string accessTokenHash = SecretProtector.Protect(cyveTorUser.Token);
				string cookieSecretHash = SecretProtector.Protect(cyveTorUser.CookieSecret);
				ServerUser serverUser2 = serverUser.Unlock(passwordHash, accessTokenHash, cookieSecretHash);
				return await _userDatabase.SaveAsync(serverUser2, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
			}
			return null;
		}
		throw new ArgumentException("UnlockUser arguments are missing.");
	}

	public async Task<ServerUser> ForgetPasswordAsync(CyveTorUser cyveTorUser, CancellationToken cancellationToken)
	{
		using IDisposable disposable = Profiler.Task("UserService.ForgetPasswordAsync");
		if (!string.IsNullOrEmpty(cyveTorUser.PasswordResetSecret) && cyveTorUser.PasswordResetDate.HasValue)
		{
			ServerUser serverUser = (await _userDatabase.GetAsync(UserDatabaseQuery.AllNotMarkedAsDeleted.WithUserTypeAndKey(cyveTorUser.UserType, cyveTorUser.UserKey), cancellationToken).ConfigureAwait(continueOnCapturedContext: false)).SingleOrDefault();
			// Locked accounts cannot start a reset: a non-empty stored lock secret makes this
			// return null.
			if (serverUser != null && string.IsNullOrEmpty(serverUser.LockSecret))
			{
				ServerUser serverUser2 = serverUser.ForgetPassword(SecretProtector.Protect(cyveTorUser.PasswordResetSecret), cyveTorUser.PasswordResetDate.Value);
				return await _userDatabase.SaveAsync(serverUser2, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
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
			ServerUser serverUser = (await _userDatabase.GetAsync(UserDatabaseQuery.AllNotMarkedAsDeleted.WithUserTypeAndKey(cyveTorUser.UserType, cyveTorUser.UserKey), cancellationToken).ConfigureAwait(continueOnCapturedContext: false)).SingleOrDefault();
			// A reset is only accepted when a prior ForgetPasswordAsync stored a reset secret and
			// the supplied one matches it after unprotecting.
			if (serverUser != null && serverUser.PasswordResetSecret != null && SecretProtector.Unprotect(serverUser.PasswordResetSecret) == cyveTorUser.PasswordResetSecret)
			{
				string passwordHash = _passwordHasher.HashPassword(cyveTorUser.Password);
				string accessTokenHash = SecretProtector.Protect(cyveTorUser.Token);
				string cookieSecretHash = SecretProtector.Protect(cyveTorUser.CookieSecret);
				ServerUser serverUser2 = serverUser.ResetPassword(passwordHash, accessTokenHash, cookieSecretHash);
				return await _userDatabase.SaveAsync(serverUser2, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
			}
			return null;
		}
		throw new ArgumentException("ResetPassword arguments are missing.");
	}
}
