using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.Core;
using Oblatix.CyveTor.Shared.Environment;
using Oblatix.CyveTor.Shared.Profiling;
using Oblatix.CyveTor.Shared.Remoting.Dtos;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Users
{
	public partial class UserService : IUserService
	{
		public async Task<ServerUser> ResetPasswordAsync(CyveTorUser cyveTorUser, CancellationToken cancellationToken)
		{
			return await ResetPasswordSoftAsync(cyveTorUser, cancellationToken).ConfigureAwait(false);
		}

		public async Task<ServerUser> ResetPasswordHardAsync(CyveTorUser cyveTorUser, CancellationToken cancellationToken)
		{
			// A hard reset sets the password to null instead of going through the soft reset.
			return await ChangePasswordAsync(cyveTorUser, null, cancellationToken);
		}

		public async Task RemoveAllExpiredPasswordResetsAsync(CancellationToken cancellationToken)
		{
			// Clears password resets inactive for longer than one day, measured back from
			// ManagedTime.Now.
			await _userDatabase.DeleteAsync(
				UserDatabaseQuery.AllInactiveLongerThan(ManagedTime.Now.Subtract(TimeSpan.FromDays(1))),
				cancellationToken
			).ConfigureAwait(false);
		}

		public async Task SetMailErrorAsync(int userId, string mailError, CancellationToken cancellationToken)
		{
			// Any earlier mail error is cleared first, so only the newest error is stored for the
			// user.
			await SetMailErrorToNullAsync(userId, cancellationToken).ConfigureAwait(false);

			await _userDatabase.SaveAsync(new UserMailError(userId, mailError), cancellationToken).ConfigureAwait(false);
		}

		[System.Runtime.Versioning.SupportedOSPlatform("windows")]
		private Task UpdateNameFromActiveDirectoryAsync(ServerUser user, CancellationToken cancellationToken)
		{
			return Task.CompletedTask;
		}

		private async Task RemoveAllUserReferencesAsync(int userId, CancellationToken cancellationToken)
		{
			// Work-time settings are removed before the user's timeline deletions are queued.
			await DeleteCustomWorkTimeSettingsAsync(userId, cancellationToken).ConfigureAwait(false);

			await DeleteUserTimelinesAsync(userId, cancellationToken).ConfigureAwait(false);
		}

		private async Task DeleteCustomWorkTimeSettingsAsync(int userId, CancellationToken cancellationToken)
		{
			// The settings repository may be absent, in which case there is nothing to delete and
			// the step is skipped.
			if (_customWorkTimeSettingsRepository != null)
				await _customWorkTimeSettingsRepository.DeleteAsync(x => x.UserId == userId, cancellationToken).ConfigureAwait(false);
		}

		private async Task DeleteUserTimelinesAsync(int userId, CancellationToken cancellationToken)
		{
			// Only timelines whose UserId matches are selected; a user with no timelines queues an
			// empty sequence of commands.
			var userTimelines = _timelineRepository.Collection.Where(x => x.UserId == userId);

			// ToArray fixes the timeline list once, so the queued commands reflect the timelines
			// present at this moment.
			var timelineDeleteCommands = userTimelines
				.Select(x => new TimelineDeleteDto { TimelineIdentifier = x.LongIdentifier }).ToArray();

			var queueCommands = timelineDeleteCommands
				.Select(command =>
				{
					return new CommandQueueItem
					{
						Command = command,
						UserIdentity = UserIdentity.Identifier(userId)
					};
				});

			// Timelines are not deleted here; each deletion is queued as a command carrying the
			// owning user's identity.
			await _commandQueue.QueueCommandsAsync(queueCommands);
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
			return new CyveTorUser(username, displayName, password, token, cookieSecret, lockSecret, passwordResetSecret);
		}

		public async Task<ServerUser> DeactivateAsync(ServerUser serverUser, CancellationToken cancellationToken)
		{
			return await SaveAsync(serverUser.Deactivate(), cancellationToken).ConfigureAwait(false);
		}
	}
}
