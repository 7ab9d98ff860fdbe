using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Shared.DocumentDb;
using Oblatix.CyveTor.Shared.SystemInformation;

namespace Oblatix.CyveTor.Shared.Timelines.Diagnostics
{
    /// <summary>
    /// The environments that clients report, one per environment id.
    /// </summary>
    public class TimelineEnvironmentDatabase
    {
        private readonly DocumentDatabaseWithCaching<TimelineEnvironment, string, TimelineEnvironmentDto> _database;

        public TimelineEnvironmentDatabase(DocumentDatabaseWithCachingFactory factory)
        {
            // Id, timestamp and update time come from metadata. UpdatedUtcTime is not serialized,
            // so a read gives the stored metadata time.
            var configuration = DocumentConfiguration.Create<TimelineEnvironmentDto>()
                .SetDocumentType("TimelineEnvironment")
                .SetComputedId(a => a.EnvironmentId)
                .SetComputedTimestamp(a => a.Timestamp, a => RandomSequence.Parse(a).Next().Format())
                .DoNotSerialize(a => a.EnvironmentId)
                .DoNotSerialize(a => a.Timestamp)
                .DoNotSerialize(a => a.UpdatedUtcTime)
                .SetUpdateDocumentMetadata((a, m) =>
                {
                    a.EnvironmentId = m.Id;
                    a.Timestamp = m.Timestamp;
                    a.UpdatedUtcTime = m.UpdatedUtcTime;
                    return a;
                });
            _database = factory.Create(DocumentDatabaseWithCachingConfiguration.Create<TimelineEnvironment, string, TimelineEnvironmentDto>(configuration,
                a => a,
                a => new TimelineEnvironment(a.Environment, a.DeviceDisplayName, a.UpdatedUtcTime, a.Timestamp == null ? null : RandomSequence.Parse(a.Timestamp)),
                a => new TimelineEnvironmentDto { EnvironmentId = a.Environment.EnvironmentId, Environment = a.Environment, DeviceDisplayName = a.DeviceDisplayName, Timestamp = a.Timestamp?.Format() },
                a => a,
                a => a.Environment.EnvironmentId,
                a => a.Timestamp,
                a => a.UpdatedUtcTime,
                TimeSpan.FromSeconds(10)));
        }

        /// <summary>
        /// Null for a null or unknown id.
        /// </summary>
        public Task<TimelineEnvironment> GetAsync(string environmentId, CancellationToken cancellationToken) =>
            environmentId == null ? Task.FromResult<TimelineEnvironment>(null) : _database.GetSingleAsync(environmentId, cancellationToken);

        public Task<TimelineEnvironment[]> GetAllAsync(CancellationToken cancellationToken) => _database.GetAllAsync(cancellationToken);

        /// <summary>
        /// Awaited after a stored environment was replaced by a changed one, with both.
        /// </summary>
        public event Func<TimelineEnvironment, TimelineEnvironment, CancellationToken, Task> EnvironmentUpdated;

        /// <summary>
        /// Stores the environment a client reports when it is new or differs from the stored one,
        /// keeping the display name; an environment without id is not stored.
        /// </summary>
        public async Task SaveAsync(SystemEnvironment environment, CancellationToken cancellationToken)
        {
            // No id means nothing is done, and no error is raised.
            if (environment?.EnvironmentId == null)
                return;

            var existing = await GetAsync(environment.EnvironmentId, cancellationToken).ConfigureAwait(false);
            if (existing == null)
                await _database.CreateAsync(new TimelineEnvironment(environment, null, DateTime.UtcNow, null), cancellationToken).ConfigureAwait(false);
            else if (!EnvironmentsEqual(existing.Environment, environment))
            {
                // The existing timestamp is passed on for the update, and the display name is
                // kept.
                var updated = await _database.UpdateAsync(new TimelineEnvironment(environment, existing.DeviceDisplayName, DateTime.UtcNow, existing.Timestamp), cancellationToken).ConfigureAwait(false);
                // Runs only on a real change, never on create. With several handlers all run, but
                // only the last one's task is awaited.
                if (EnvironmentUpdated != null)
                    await EnvironmentUpdated(existing, updated, cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Equal when both are null, or when they have the same count and every key has an == equal
        /// value. Entry order does not matter.
        /// </summary>
        public static bool EnvironmentsEqual(SystemEnvironment environment1, SystemEnvironment environment2) =>
            environment1 == null || environment2 == null
                ? environment1 == environment2
                : environment1.Count == environment2.Count && environment1.All(a => environment2.TryGetValue(a.Key, out var value) && value == a.Value);
    }
}
