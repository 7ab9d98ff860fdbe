/*
 * Reads and deletes a single timeline named by the key in the route. Get loads the timeline
 * through the handler helper with read access, checks edit-content access separately, and returns
 * a V3TimelineResource with no change list. Delete passes the key straight to the helper, which
 * carries out the removal.
 */
using Oblatix.CyveTor.Server.Host;
using Oblatix.CyveTor.Server.Links;
using Oblatix.CyveTor.Server.Resources.V3;
using Oblatix.CyveTor.Server.ServerTagging;
using Oblatix.CyveTor.Server.Timelines;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Logging;
using Oblatix.CyveTor.Shared.Profiling;
using Oblatix.CyveTor.Shared.Timelines;
using Oblatix.CyveTor.Shared.Timelines.Locking;
using Oblatix.CyveTor.Shared.Timelines.ChangeLogs.Schema;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Shared.Timelines.Diagnostics;

namespace Oblatix.CyveTor.Server.Handlers.Api.V3
{
    [Route("api/timelines/{timelineKey}")]
    [Authorize]
    public class V3TimelineController : Controller
    {
        private readonly TimelineHandlerHelper _timelineHandlerHelper;
        private readonly IUris _uris;
        private readonly RequestStore _requestStore;
        private readonly TimelineServiceHelper _timelineServiceHelper;

        private readonly ServerTagTimelineService _serverTagTimelineService;

        public V3TimelineController(TimelineHandlerHelper timelineHandlerHelper, IUris uris, RequestStore requestStore, TimelineServiceHelper timelineServiceHelper, ServerTagTimelineService serverTagTimelineService)
        {
            _timelineHandlerHelper = timelineHandlerHelper;
            _uris = uris;
            _requestStore = requestStore;
            _timelineServiceHelper = timelineServiceHelper;
            _serverTagTimelineService = serverTagTimelineService;
        }

        [HttpGet]
        [ApiVersion(3)]
        public async Task<object> Get(string timelineKey, CancellationToken cancellationToken)
        {
            // Read access is enforced by the helper, which also supplies the owner, environment
            // and whether an update is in progress.
            var result = await _timelineHandlerHelper.GetTimelineAsync(timelineKey, TimelineAccessType.Read, cancellationToken);

            var isServerTagTimeline = _serverTagTimelineService.IsServerTagTimeline(result.Timeline);

            // Edit-content access only sets a flag in the response; it does not stop the read.
            var hasEditContentAccess = await _timelineServiceHelper.HasAccessToTimelineAsync(result.Timeline, result.TimelineEnvironment, TimelineAccessType.EditContent, cancellationToken);
            // The change list argument is null, so only the timeline's state is returned, with no
            // changes.
            return V3TimelineResource.Create(_uris, _requestStore.User.UserId, result.Owner, result.Timeline, result.TimelineEnvironment, TimelineUpdateState.Get(result.IsUpdating), null, isServerTagTimeline, hasEditContentAccess);
        }

        [HttpDelete]
        [ApiVersion(3)]
        public async Task Delete(string timelineKey)
        {
            // CancellationToken.None is passed, so a dropped request does not cancel the delete
            // once it has started.
            await _timelineHandlerHelper.DeleteTimelineAsync(timelineKey, CancellationToken.None);
        }
    }
}
