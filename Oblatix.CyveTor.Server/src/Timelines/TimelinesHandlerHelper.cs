/*
 * Serves the timeline list handlers. Timelines from ITimelineService are filtered by the query,
 * then cut by TimelineServiceHelper to those the caller may view. They are returned in a
 * TimelinesHandlerResult with all environments and a map of all users. The republish check reads
 * the minimum interval from a fresh settings snapshot on each call and compares it with UTC now.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Server.Host;
using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Timelines;
using Oblatix.CyveTor.Shared.Timelines.Diagnostics;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Timelines
{
    public class TimelinesHandlerHelper
    {
        private readonly ITimelineService _timelineService;
        private readonly TimelineEnvironmentDatabase _timelineEnvironmentDatabase;
        private readonly TimelineServiceHelper _timelineServiceHelper;
        private readonly IUserDatabase _userDatabase;
        private readonly RequestStore _requestStore;
        private readonly GlobalAppSettings _globalAppSettings;

        public TimelinesHandlerHelper(ITimelineService timelineService, TimelineEnvironmentDatabase timelineEnvironmentDatabase, TimelineServiceHelper timelineServiceHelper,
            IUserDatabase userDatabase, RequestStore requestStore, GlobalAppSettings globalAppSettings)
        {
            _timelineService = timelineService;
            _timelineEnvironmentDatabase = timelineEnvironmentDatabase;
            _timelineServiceHelper = timelineServiceHelper;
            _userDatabase = userDatabase;
            _requestStore = requestStore;
            _globalAppSettings = globalAppSettings;
        }

        /// <summary>
        /// The timelines the caller may read, narrowed by each filter given; with every
        /// environment and every owner by id.
        /// </summary>
        public async Task<TimelinesHandlerResult> GetTimelinesAsync(string timelineKey, bool ownedOnly, string environmentId, string schemaName, CancellationToken cancellationToken)
        {
            // Filtering runs in memory over every timeline, before authorization. A null key,
            // environment id or schema name skips that filter. Matches use == and are exact and
            // case-sensitive: for example, key "a" with the other filters null keeps only
            // timelines keyed "a". ownedOnly reads _requestStore.User.UserId directly, so it needs
            // a user on the request.
            var timelines = (await _timelineService.GetTimelinesAsync(cancellationToken).ConfigureAwait(false))
                .Where(a => (timelineKey == null || a.TimelineKey == timelineKey) && (!ownedOnly || a.OwnerId == _requestStore.User.UserId)
                    && (environmentId == null || a.EnvironmentId == environmentId) && (schemaName == null || a.Schema.Type.Name == schemaName))
                .ToArray();
            var timelineEnvironments = await _timelineEnvironmentDatabase.GetAllAsync(cancellationToken).ConfigureAwait(false);
            // A caller without ViewTimelines keeps only their own timelines here, whatever the
            // filters let through.
            timelines = await _timelineServiceHelper.GetAuthorizedTimelinesAsync(timelines, timelineEnvironments, Operation.ViewTimelines, cancellationToken).ConfigureAwait(false);
            // Keyed by UserId; ToDictionary throws if two users share an id.
            var users = (await _userDatabase.GetAllUsersAsync(cancellationToken).ConfigureAwait(false)).ToDictionary(a => a.UserId);
            return new TimelinesHandlerResult(timelines, timelineEnvironments, users);
        }

        /// <summary>
        /// Only the owner may publish a timeline again, and only once it was not updated for
        /// general.minRepublishTime.
        /// </summary>
        public bool CanTimelineBeRepublished(Timeline timeline, int userId) =>
            timeline.OwnerId == userId && (timeline.LastUpdate == null ||
                DateTime.UtcNow - timeline.LastUpdate.UpdatedUtcTime >= _globalAppSettings.GetSnapshot().GetGeneralMinRepublishTime());
    }
}
