/*
 * Serves the change feed of one timeline and accepts new changes to it. Get reads the public
 * changes after a client-supplied change ID, capped at 1000, then loads the timeline with read
 * access and returns it with those changes as a V3TimelineResource. Post takes a per-timeline
 * update lock, checks the expected last change ID, ownership, schema type and expected
 * environment, then appends the changes and returns the updated timeline without a change list.
 * The lock taken at the start of Post is released in a finally block, so every exit path,
 * including early 409 replies and exceptions, frees it.
 */
using System;
using System.Data;
using System.Linq;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Server.Host;
using Oblatix.CyveTor.Server.Links;
using Oblatix.CyveTor.Server.Resources.V3;
using Oblatix.CyveTor.Server.ServerTagging;
using Oblatix.CyveTor.Server.Timelines;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Logging;
using Oblatix.CyveTor.Shared.Timelines;
using Oblatix.CyveTor.Shared.Timelines.Diagnostics;
using Oblatix.CyveTor.Shared.Timelines.Locking;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Oblatix.CyveTor.Server.Handlers.Api.V3
{
    /// <summary>
    /// Both actions share this route, so timelineKey is bound from the URL rather than the query or
    /// body.
    /// </summary>
    [Route("api/timelines/{timelineKey}/changes")]
    [Authorize]
    public class V3TimelineChangesControllers : Controller
    {
        private readonly TimelineHandlerHelper _timelineHandlerHelper;
        private readonly ITimelineService _timelineService;
        private readonly TimelineLockService _timelineLockService;
        private readonly TimelineEnvironmentDatabase _timelineEnvironmentDatabase;
        private readonly IUris _uris;
        private readonly RequestStore _requestStore;
        private readonly GlobalAppSettings _globalAppSettings;

        private readonly TimelineServiceHelper _timelineServiceHelper;
        private readonly ServerTagTimelineService _serverTagTimelineService;

        public V3TimelineChangesControllers(TimelineHandlerHelper timelineHandlerHelper, ITimelineService timelineService, TimelineLockService timelineLockService,
            TimelineEnvironmentDatabase timelineEnvironmentDatabase, IUris uris, RequestStore requestStore, GlobalAppSettings globalAppSettings, TimelineServiceHelper timelineServiceHelper, ServerTagTimelineService serverTagTimelineService)
        {
            _timelineHandlerHelper = timelineHandlerHelper;
            _timelineService = timelineService;
            _timelineLockService = timelineLockService;
            _timelineEnvironmentDatabase = timelineEnvironmentDatabase;
            _uris = uris;
            _requestStore = requestStore;
            _globalAppSettings = globalAppSettings;
            _timelineServiceHelper = timelineServiceHelper;
            _serverTagTimelineService = serverTagTimelineService;
        }

        [HttpGet]
        [ApiVersion(3)]
        public async Task<IActionResult> Get(string timelineKey, string afterChangeId, int? maxChangeCount, CancellationToken cancellationToken)
        {
            TimelineChanges changes;
            try
            {
                // The page size is capped at 1000: a null maxChangeCount gives 1000, 5000 gives
                // 1000 and 50 stays 50, while values below 1000, zero and negatives included, pass
                // through unchanged.
                changes = await _timelineService.GetNewPublicChangesAsync(timelineKey, RandomSequence.Parse(afterChangeId), Math.Min(1000, maxChangeCount ?? 1000), cancellationToken);
            }
            catch (DBConcurrencyException ex)
            {
                // A concurrency conflict while reading changes becomes a 409 whose body is the
                // exception message.
                return StatusCode(409,ex.Message);
            }
            catch (TimelineNotFoundException)
            {
                // The timeline service's not-found exception is translated into the server's
                // NotFoundException.
                throw new NotFoundException("Timeline does not exist.");
            }

            // The timeline attached to the fetched changes is loaded again with Read access to get
            // the owner, environment and update flag that the resource needs.
            var result = await _timelineHandlerHelper.GetTimelineAsync(changes.Timeline, TimelineAccessType.Read, cancellationToken);
            var isServerTagTimeline = _serverTagTimelineService.IsServerTagTimeline(result.Timeline);
            // Edit-content access is checked on its own so the resource can show whether the
            // caller may edit, beyond the read access already required.
            var hasEditContentAccess = await _timelineServiceHelper.HasAccessToTimelineAsync(result.Timeline, result.TimelineEnvironment, TimelineAccessType.EditContent, cancellationToken);
            return new ObjectResult(V3TimelineResource.Create(_uris, _requestStore.User.UserId, result.Owner, result.Timeline, result.TimelineEnvironment, TimelineUpdateState.Get(result.IsUpdating), changes.Changes, isServerTagTimeline, hasEditContentAccess));
        }

        [HttpPost]
        [ApiVersion(3)]
        public async Task<IActionResult> Post(string timelineKey, [FromBody]V3ChangesPostRequestResource changes)
        {
            IDisposable timelineLock;
            try
            {
                // The lock comes before any reads so the last-change check and the append below
                // happen with no other update in between; a wait over 3 seconds raises
                // TimeoutException.
                timelineLock = await _timelineLockService.LockTimelineForUpdateAsync(timelineKey, TimeSpan.FromSeconds(3), CancellationToken.None);
            }
            catch (TimeoutException)
            {
                ApplicationLog.WriteError($"Timeline update lock timeout for timeline '{timelineKey}'.");
                // A timeout means another update holds the lock, so the client gets 409 rather
                // than waiting longer.
                return StatusCode(409, "Changes for timeline are already being processed.");
            }

            try
            {
                // Loading with Write access happens inside the try so a failure here still
                // releases the lock.
                var timelineResult = await _timelineHandlerHelper.GetTimelineAsync(timelineKey, TimelineAccessType.Write, CancellationToken.None);
              
                // Optimistic concurrency: the client must name the current last change ID. The
                // static Equals treats two nulls as equal and does not throw when only one side is
                // null.
                if (!Equals(timelineResult.Timeline.GetLastChangeId(), RandomSequence.Parse(changes.ExpectedLastChangeId)))
                {
                    ApplicationLog.WriteInfo($"Invalid expected last change ID for timeline '{timelineKey}'. Expected '{changes.ExpectedLastChangeId}', but was '{timelineResult.Timeline.GetLastChangeId()?.Format()}'.");
                    return StatusCode(409, "Invalid expected last change ID.");
                }

                // Even a caller with write access must be the owner to append changes; this throws
                // rather than returning a status code.
                if (timelineResult.Timeline.OwnerId != _requestStore.User.UserId)
                    throw new SecurityException("User is not timeline owner.");

                // If the request has no schema or it yields no schema object, the left side is
                // null and the check fails with 409.
                if (!Equals(changes.Schema?.CreateSchema()?.Type, timelineResult.Timeline.Schema.Type))
                {
                    return StatusCode(409, "Unsupported schema.");
                }

                // A null or empty expected environment ID skips this check.
                if (!string.IsNullOrEmpty(changes.ExpectedEnvironmentId) && changes.ExpectedEnvironmentId != timelineResult.Timeline.EnvironmentId)
                {
                    return StatusCode(409, "Invalid expected environment ID.");
                }

                // True when the request comes from the environment the timeline belongs to.
                var currentDevice = _requestStore.Environment?.EnvironmentId == timelineResult.Timeline.EnvironmentId;

                var deviceEnvironmentId = _globalAppSettings.GetSnapshot().GetEnvironmentEnvironmentId();

                // True when the timeline belongs to an environment other than this server's own
                // configured one.
                var isCloudTimeline = deviceEnvironmentId != timelineResult.Timeline.EnvironmentId;

                // The flag passed here is false only when the timeline belongs to this server's
                // environment and the request comes from a different environment.
                var timeline = await _timelineService.AddChangesAsync(timelineResult.Timeline, changes.Changes.Select(a => a.CreateChange()).ToArray(), null, _requestStore.Environment, currentDevice || isCloudTimeline, CancellationToken.None);

                // The already-loaded environment is reused when the request's environment matches
                // it; otherwise the environment is reloaded by the updated timeline's environment
                // ID.
                var newTimelineEnvironment = TimelineEnvironmentDatabase.EnvironmentsEqual(timelineResult.TimelineEnvironment?.Environment, _requestStore.Environment) 
                    ? timelineResult.TimelineEnvironment 
                    : await _timelineEnvironmentDatabase.GetAsync(timeline.EnvironmentId, CancellationToken.None);

                var isServerTagTimeline = _serverTagTimelineService.IsServerTagTimeline(timeline);
                // Access is computed again against the updated timeline and the environment chosen
                // above.
                var hasEditContentAccess = await _timelineServiceHelper.HasAccessToTimelineAsync(timeline, newTimelineEnvironment, TimelineAccessType.EditContent, CancellationToken.None);

                // No change list is sent back, and the update state is built from false because
                // this request's update has finished.
                return new ObjectResult(V3TimelineResource.Create(_uris, _requestStore.User.UserId, timelineResult.Owner, timeline, newTimelineEnvironment, TimelineUpdateState.Get(false), null, isServerTagTimeline, hasEditContentAccess));
            }
            finally
            {
                // Runs on every exit from the try, so the lock is held only for the duration of
                // this one update.
                timelineLock.Dispose();
            }
        }
    }
}
