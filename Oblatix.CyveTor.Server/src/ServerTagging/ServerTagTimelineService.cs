/*
 * Finds, tests for and creates a user's server tag timeline: a timeline with the Tag change-log
 * schema whose environment id is the server's own environment id from the global settings
 * snapshot. CreateServerTagTimelineAsync places the new timeline in that same environment, and
 * GetServerTagTimelineAsync finds it by the same test, so a created timeline is found again.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.SystemInformation;
using Oblatix.CyveTor.Shared.Timelines;
using Oblatix.CyveTor.Shared.Timelines.ChangeLogs.Schema;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.ServerTagging
{
    /// <summary>
    /// Each user's server tag timeline: a tag timeline in this server's own environment, where the
    /// tags entered on the web site go.
    /// </summary>
    public class ServerTagTimelineService
    {
        private readonly ITimelineService _timelineService;
        private readonly GlobalAppSettings _globalAppSettings;

        public ServerTagTimelineService(ITimelineService timelineService, GlobalAppSettings globalAppSettings)
        {
            _timelineService = timelineService;
            _globalAppSettings = globalAppSettings;
        }

        /// <summary>
        /// Reads the environment id from a fresh snapshot on each call; the two-argument form lets
        /// a caller test many timelines against one id it read once.
        /// </summary>
        public bool IsServerTagTimeline(Timeline timeline) => IsServerTagTimeline(timeline, _globalAppSettings.GetSnapshot().GetEnvironmentEnvironmentId());

        public bool IsServerTagTimeline(Timeline timeline, string deviceEnvironmentId) =>
            timeline.Schema.Type.Name == ChangeLogSchemas.Tag.Type.Name && timeline.EnvironmentId == deviceEnvironmentId;

        /// <summary>
        /// DBConcurrencyException when the user has one.
        /// </summary>
        public Task<Timeline> CreateServerTagTimelineAsync(ServerUser user, SystemEnvironment environment, TimelineProperty[] properties, CancellationToken cancellationToken)
        {
            var serverEnvironment = new SystemEnvironment { EnvironmentId = _globalAppSettings.GetSnapshot().GetEnvironmentEnvironmentId() };
            // The key is "ServerTags-" plus the user id, e.g. user 12 gets "ServerTags-12". The
            // caller's environment goes as the last argument, apart from the server environment
            // the timeline lives in.
            return _timelineService.CreateTimelineAsync(CreateTimeline.ServerMaster("ServerTags-" + user.UserId, null, serverEnvironment, user.UserId,
                "Server tags", ChangeLogSchemas.Tag, properties, environment), cancellationToken);
        }

        /// <summary>
        /// Loads every timeline and keeps the first one owned by the user that passes
        /// IsServerTagTimeline; null when there is none.
        /// </summary>
        public async Task<Timeline> GetServerTagTimelineAsync(ServerUser user, CancellationToken cancellationToken) =>
            (await _timelineService.GetTimelinesAsync(cancellationToken).ConfigureAwait(false)).FirstOrDefault(a => a.OwnerId == user.UserId && IsServerTagTimeline(a));
    }
}
