/*
 * Lists timelines and creates new ones. Get fetches timelines filtered by key, ownership,
 * environment and schema name, works out which of them the caller may edit and which are
 * server-tag timelines, and passes these answers to the resource builder as delegates. Post first
 * refuses callers for whom ModifyNotAllowed is authorized. With no key and the tag schema, it then
 * creates a server-tag timeline; otherwise it checks the schema and locks the key, handles an
 * existing timeline with that key by republishing or returning 409, and creates a server master
 * timeline. Both branches end by loading the new timeline's environment and returning it as a
 * V3TimelineResource.
 */
using Oblatix.CyveTor.Server.Host;
using Oblatix.CyveTor.Server.Links;
using Oblatix.CyveTor.Server.Resources.V3;
using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Server.ServerTagging;
using Oblatix.CyveTor.Server.Timelines;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Logging;
using Oblatix.CyveTor.Shared.Profiling;
using Oblatix.CyveTor.Shared.Timelines;
using Oblatix.CyveTor.Shared.Timelines.ChangeLogs.Schema;
using Oblatix.CyveTor.Shared.Timelines.Diagnostics;
using Oblatix.CyveTor.Shared.Timelines.Locking;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Shared;

namespace Oblatix.CyveTor.Server.Handlers.Api.V3
{
    [Route("api/timelines")]
    [Authorize]
    public class V3TimelinesController : Controller
    {
        private readonly TimelinesHandlerHelper _timelinesHandlerHelper;
        private readonly TimelineLockService _timelineLockService;
        private readonly ITimelineService _timelineService;
        private readonly ServerTagTimelineService _serverTagTimelineService;
        private readonly TimelineEnvironmentDatabase _timelineEnvironmentDatabase;
        private readonly IUris _uris;
        private readonly RequestStore _requestStore;
        private readonly IAuthorizer _authorizer;
        private readonly TimelineServiceHelper _timelineServiceHelper;
        private readonly GlobalAppSettings _appSettings;

        public V3TimelinesController(TimelinesHandlerHelper timelinesHandlerHelper, TimelineLockService timelineLockService, ITimelineService timelineService, ServerTagTimelineService serverTagTimelineService,
            TimelineEnvironmentDatabase timelineEnvironmentDatabase, IUris uris, RequestStore requestStore, IAuthorizer authorizer, TimelineServiceHelper timelineServiceHelper, GlobalAppSettings appSettings)
        {
            _timelinesHandlerHelper = timelinesHandlerHelper;
            _timelineLockService = timelineLockService;
            _timelineService = timelineService;
            _serverTagTimelineService = serverTagTimelineService;
            _timelineEnvironmentDatabase = timelineEnvironmentDatabase;
            _uris = uris;
            _requestStore = requestStore;
            _authorizer = authorizer;
            _timelineServiceHelper = timelineServiceHelper;
            _appSettings = appSettings;
        }

        [HttpGet]
        [ApiVersion(3)]
        public async Task<V3TimelinesResource> Get(string timelineKey, bool ownedOnly, string environmentId, string schemaName, CancellationToken cancellationToken)
        {
            var timelines = await _timelinesHandlerHelper.GetTimelinesAsync(timelineKey, ownedOnly, environmentId, schemaName, cancellationToken);

            // Keys are gathered into a HashSet so the per-timeline lookup the resource builder
            // makes is a constant-time Contains.
            var timelinesWithEditContentAccess = (await _timelineServiceHelper.GetAuthorizedTimelinesAsync(timelines.Timelines, timelines.TimelineEnvironments, Operation.EditContent, cancellationToken)).Select(a => a.TimelineKey).ToHashSet();
            var deviceEnvironmentId = _appSettings.GetSnapshot().GetEnvironmentEnvironmentId();

            // Unlike the single-timeline controllers, the server-tag test here is given this
            // server's environment ID read once from the app settings.
            var serverTagTimelines = timelines.Timelines.Where(a => _serverTagTimelineService.IsServerTagTimeline(a, deviceEnvironmentId)).Select(a => a.TimelineKey).ToHashSet();
            // Lock state is not captured up front; IsTimelineLocked is called for a timeline
            // whenever the builder invokes this delegate.
            return V3TimelinesResource.Create(_uris, _requestStore.User.UserId, timelines.Timelines, timelines.TimelineEnvironments, a => timelines.Users[a], a => _timelineLockService.IsTimelineLocked(a), a => serverTagTimelines.Contains(a), a => timelinesWithEditContentAccess.Contains(a));
        }

        [HttpPost]
        [ApiVersion(3)]
        public async Task<IActionResult> Post([FromBody]V3TimelineResource timelineResource)
        {
            // When this operation is authorized, the request ends here with 200 and a message, and
            // nothing is created.
            if (await _authorizer.IsAuthorizedAsync(Operation.ModifyNotAllowed, CancellationToken.None))
                return StatusCode(200, "Anonymous user. Modify not allowed.");
            
            // A missing property list stays null; each property given is created with the flag set
            // to true.
            var timelineProperties = timelineResource.Properties?.Select(a => TimelineProperty.Create(a.Name, a.Value, true)).ToArray();
            bool isServerTagTimeline;
            Timeline timeline;
            // The server-tag path is taken only when no key is supplied and the schema name equals
            // the tag schema's name; the service creates the timeline for the current user and
            // environment.
            if (timelineResource.TimelineKey == null && timelineResource.Schema?.Name == ChangeLogSchemas.Tag.Type.Name)
            {
                try
                {
                    timeline = await _serverTagTimelineService.CreateServerTagTimelineAsync(_requestStore.User, _requestStore.Environment, timelineProperties, CancellationToken.None);
                }
                catch (DBConcurrencyException ex)
                {
                    // A concurrency conflict during server-tag creation becomes a 409 with the
                    // exception message.
                    return StatusCode(409, ex.Message);
                }
                
                isServerTagTimeline = true;
            }
            else
            {
                // The schema is checked before a republish deletes the old timeline, so an
                // unsupported schema leaves it in place.
                var schema = timelineResource.Schema?.CreateSchema();
                if (schema == null)
                    return StatusCode(422, "Unsupported schema.");

                // The lock is taken before the try, so the finally only disposes a lock that was
                // actually obtained.
                var timelineLock = await _timelineLockService.LockTimelineForUpdateAsync(timelineResource.TimelineKey, TimeSpan.FromSeconds(3), CancellationToken.None);
                try
                {
                    // Checking for an existing timeline under the lock means two creates for the
                    // same key cannot both pass this check at once.
                    var existingTimeline = await _timelineService.GetTimelineAsync(timelineResource.TimelineKey, CancellationToken.None);
                    if (existingTimeline != null)
                    {
                        // Republish must be explicitly true, and the helper must allow the current
                        // user to republish that timeline.
                        if (timelineResource.Republish == true && _timelinesHandlerHelper.CanTimelineBeRepublished(existingTimeline, _requestStore.User.UserId))
                        {
                            // The old timeline is deleted with the reason "Republish" so the
                            // create below can reuse its key.
                            await _timelineService.DeleteTimelineAsync(timelineResource.TimelineKey, "Republish", _requestStore.Environment, CancellationToken.None);
                        }
                        else
                        {
                            ApplicationLog.WriteInfo($"Duplicate timeline: {_requestStore.Environment?.ToJson()},userId: {_requestStore.User.UserId},username: {_requestStore.User.Username},timelineKey: {timelineResource.TimelineKey}");
                            // Any other existing timeline with this key is a duplicate and is
                            // rejected with 409.
                            return StatusCode(409, "Timeline with the same key already exist.");
                        }
                    }

                    // The request's environment is passed in two argument positions, and the
                    // caller becomes the owner.
                    var createTimeline = CreateTimeline.ServerMaster(timelineResource.TimelineKey, null, _requestStore.Environment, _requestStore.User.UserId, timelineResource.Name, schema, timelineProperties, _requestStore.Environment);
                    timeline = await _timelineService.CreateTimelineAsync(createTimeline, CancellationToken.None);
                }
                catch (DBConcurrencyException e)
                {
                    // A concurrency conflict on create gets the same logging and 409 reply as the
                    // duplicate check above.
                    Profiler.Error(e, "Duplicate timeline error.");
                    ApplicationLog.WriteError(e);
                    ApplicationLog.WriteInfo($"Duplicate timeline: {_requestStore.Environment?.ToJson()},userId: {_requestStore.User.UserId},username: {_requestStore.User.Username},timelineKey: {timelineResource.TimelineKey}");
                    return StatusCode(409, "Timeline with the same key already exist.");
                }
                finally
                {
                    // Frees the key's lock on success, on the 409 paths and on exceptions.
                    timelineLock.Dispose();
                }
                
                isServerTagTimeline = false;
            }

            // Both branches load the environment by the new timeline's environment ID.
            var timelineEnvironment = await _timelineEnvironmentDatabase.GetAsync(timeline.EnvironmentId, CancellationToken.None);

            // The requesting user is passed as owner, with no update state and no change list, and
            // edit access is reported as true for the new timeline.
            return new ObjectResult(V3TimelineResource.Create(_uris, _requestStore.User.UserId, _requestStore.User, timeline, timelineEnvironment, null, null, isServerTagTimeline, true));
        }
    }
}
