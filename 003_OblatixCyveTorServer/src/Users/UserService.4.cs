using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Shared.Profiling;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Users
{
public partial class UserService : IUserService
{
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
			IDisposable lockDisposable = await _getOrCreateUserLock.LockAsync(UserTypeAndKey.Format(userSource.UserType, userSource.UserKey), cancellationToken).ConfigureAwait(false);
			using(lockDisposable)
			{
				ServerUser[] users = await _userDatabase.GetAsync(UserDatabaseQuery.AllNotMarkedAsDeleted.WithUserTypeAndKey(userSource.UserType, userSource.UserKey), cancellationToken).ConfigureAwait(false);
				var user = users.SingleOrDefault();
				if(user == null)
				{
					if(userSource.GetType() == typeof(CyveTorUser))
						throw new UserNotFoundException();

					using(Profiler.Task("CreateUser"))
					{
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
					return new GetOrCreateUserResult(user, false);
				}
				else if(user.Username != (userSource.Username ?? ""))
				{
					user = await _userDatabase.SaveAsync(user.Update(userSource.Username ?? "", user.Name), cancellationToken).ConfigureAwait(false);
				}

				return new GetOrCreateUserResult(user, true);
			}
		}
	}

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
			var cyveTorUser = (CyveTorUser)user;
			if (string.IsNullOrEmpty(cyveTorUser.LockSecret) || string.IsNullOrEmpty(cyveTorUser.Username) || !cyveTorUser.ValidateEmail()) 
			{
				throw new System.ArgumentException("CreateUser arguments are invalid or misssing.");
			}
			
			var securedSecret = Crypto.Sha256Hash(cyveTorUser.LockSecret);
			var newUser = ServerUser.CreateNew("CyveTor", cyveTorUser.UserKey, cyveTorUser.Username, 
				cyveTorUser.DisplayName, null, null, null, securedSecret, 1, null);
			var saveResult = await _userDatabase.SaveAsync(newUser, cancellationToken).ConfigureAwait(false);
			return saveResult;
		}
	}
}
}
