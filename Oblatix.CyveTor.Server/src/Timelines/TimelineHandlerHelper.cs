/*
 * Loads a timeline for a request and checks access before anything else is looked up. The key
 * overload turns a missing timeline into NotFoundException and hands over to the Timeline
 * overload. That overload loads the environment, asks TimelineServiceHelper about the requested
 * access type, then adds the owner and whether the timeline is locked. DeleteTimelineAsync reuses
 * this path with write access as its check before it deletes.
 */
using System.Linq;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Server.Host;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.Timelines;
using Oblatix.CyveTor.Shared.Timelines.Diagnostics;
using Oblatix.CyveTor.Shared.Timelines.Locking;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Timelines
{
    /// <summary>
    /// One timeline with its environment, owner and update state, for a caller with the access
    /// asked for: NotFoundException when there is no such timeline, SecurityException without
    /// access.
    /// </summary>
    public class TimelineHandlerHelper
    {
        private readonly ITimelineService _timelineService;
        private readonly TimelineEnvironmentDatabase _timelineEnvironmentDatabase;
        private readonly TimelineServiceHelper _timelineServiceHelper;
        private readonly TimelineLockService _timelineLockService;
        private readonly IUserDatabase _userDatabase;
        private readonly RequestStore _requestStore;

        public TimelineHandlerHelper(ITimelineService timelineService, TimelineEnvironmentDatabase timelineEnvironmentDatabase, TimelineServiceHelper timelineServiceHelper,
            TimelineLockService timelineLockService, IUserDatabase userDatabase, RequestStore requestStore)
        {
            _timelineService = timelineService;
            _timelineEnvironmentDatabase = timelineEnvironmentDatabase;
            _timelineServiceHelper = timelineServiceHelper;
            _timelineLockService = timelineLockService;
            _userDatabase = userDatabase;
            _requestStore = requestStore;
        }

        public async Task<TimelineHandlerResult> GetTimelineAsync(string timelineKey, TimelineAccessType accessType, CancellationToken cancellationToken)
        {
            var timeline = await _timelineService.GetTimelineAsync(timelineKey, cancellationToken).ConfigureAwait(false) ?? throw new NotFoundException("Timeline does not exist.");
            return await GetTimelineAsync(timeline, accessType, cancellationToken).ConfigureAwait(false);
        }

        public async Task<TimelineHandlerResult> GetTimelineAsync(Timeline timeline, TimelineAccessType accessType, CancellationToken cancellationToken)
        {
            var timelineEnvironment = await _timelineEnvironmentDatabase.GetAsync(timeline.EnvironmentId, cancellationToken).ConfigureAwait(false);
            // The environment is fetched first because the access check needs it alongside the
            // timeline.
            if (!await _timelineServiceHelper.HasAccessToTimelineAsync(timeline, timelineEnvironment, accessType, cancellationToken).ConfigureAwait(false))
                throw new SecurityException("Access to timeline denied.");

            // Only users not marked as deleted are searched, so the owner is null when that user
            // is marked deleted or absent.
            var owner = (await _userDatabase.GetAsync(UserDatabaseQuery.AllNotMarkedAsDeleted.WithUserIds(timeline.OwnerId), cancellationToken).ConfigureAwait(false)).FirstOrDefault();
            // The lock state is read from TimelineLockService by key at the time of the call.
            return new TimelineHandlerResult(timeline, timelineEnvironment, owner, _timelineLockService.IsTimelineLocked(timeline.TimelineKey));
        }

        /// <summary>
        /// Needs write access.
        /// </summary>
        public async Task DeleteTimelineAsync(string timelineKey, CancellationToken cancellationToken)
        {
            // The result is discarded. The call only throws NotFoundException or
            // SecurityException, so deletion never runs for a missing timeline or without write
            // access.
            await GetTimelineAsync(timelineKey, TimelineAccessType.Write, cancellationToken).ConfigureAwait(false);
            // Passes "Delete" and the request's environment, which Startup sets on RequestStore
            // from the headers of API requests.
            await _timelineService.DeleteTimelineAsync(timelineKey, "Delete", _requestStore.Environment, cancellationToken).ConfigureAwait(false);
        }
    }
}
