using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Shared.SystemInformation;
using Oblatix.CyveTor.Shared.Timelines.ChangeLogs;

namespace Oblatix.CyveTor.Shared.Timelines
{
    public interface ITimelineService
    {
        Task<Timeline[]> GetTimelinesAsync(CancellationToken cancellationToken);

        /// <summary>
        /// Null when there is no timeline with the key.
        /// </summary>
        Task<Timeline> GetTimelineAsync(string timelineKey, CancellationToken cancellationToken);

        /// <summary>
        /// Throws DBConcurrencyException when a timeline with the key exists.
        /// </summary>
        Task<Timeline> CreateTimelineAsync(CreateTimeline createTimeline, CancellationToken cancellationToken);

        Task DeleteTimelineAsync(string timelineKey, string reason, SystemEnvironment environment, CancellationToken cancellationToken);

        /// <summary>
        /// Appends the changes with new ids after the last one. A given expected last change id must
        /// be the last one, else DBConcurrencyException; updateLastUpdate records the environment as
        /// the timeline's last update.
        /// </summary>
        Task<Timeline> AddChangesAsync(Timeline timeline, Change[] changes, RandomSequence expectedLastChangeId, SystemEnvironment environment,
            bool updateLastUpdate, CancellationToken cancellationToken);

        /// <summary>
        /// At most maxChangeCount committed changes after the given id (all when it is null or of
        /// another series); TimelineNotFoundException when there is no such timeline.
        /// </summary>
        Task<TimelineChanges> GetNewPublicChangesAsync(string timelineKey, RandomSequence afterChangeId, int maxChangeCount, CancellationToken cancellationToken);
    }
}
