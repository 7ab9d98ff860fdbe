/*
 * Combines ownership, taken from the request's user in RequestStore, with a role check through
 * IAuthorizer. A single timeline is checked by mapping its access type to an operation, while a
 * whole list is settled by one authorizer call.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Server.Host;
using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Shared.Timelines;
using Oblatix.CyveTor.Shared.Timelines.Diagnostics;

namespace Oblatix.CyveTor.Server.Timelines
{
    /// <summary>
    /// The owner may do everything with a timeline; others what their server roles allow: read
    /// with ViewTimelines, write with EditTimelines, edit content with EditContent.
    /// </summary>
    public class TimelineServiceHelper
    {
        private readonly IAuthorizer _authorizer;
        private readonly RequestStore _requestStore;

        public TimelineServiceHelper(IAuthorizer authorizer, RequestStore requestStore)
        {
            _authorizer = authorizer;
            _requestStore = requestStore;
        }

        /// <summary>
        /// The || short-circuits, so the authorizer is asked only when the caller is not the owner.
        /// </summary>
        public async Task<bool> HasAccessToTimelineAsync(Timeline timeline, TimelineEnvironment timelineEnvironment, TimelineAccessType accessType, CancellationToken cancellationToken) =>
            timeline.OwnerId == _requestStore.User?.UserId || await _authorizer.IsAuthorizedAsync(GetOperation(accessType), cancellationToken).ConfigureAwait(false);

        /// <summary>
        /// If the operation is allowed, the same array comes back; otherwise a new array holds only
        /// the caller's own timelines and may be empty.
        /// </summary>
        public async Task<Timeline[]> GetAuthorizedTimelinesAsync(Timeline[] timelines, TimelineEnvironment[] timelineEnvironments, Operation operation, CancellationToken cancellationToken) =>
            await _authorizer.IsAuthorizedAsync(operation, cancellationToken).ConfigureAwait(false)
                ? timelines
                : timelines.Where(a => a.OwnerId == _requestStore.User?.UserId).ToArray();

        /// <summary>
        /// Any access type other than Read and EditContent falls through to EditTimelines.
        /// </summary>
        private static Operation GetOperation(TimelineAccessType accessType) =>
            accessType == TimelineAccessType.Read ? Operation.ViewTimelines : accessType == TimelineAccessType.EditContent ? Operation.EditContent : Operation.EditTimelines;
    }
}
