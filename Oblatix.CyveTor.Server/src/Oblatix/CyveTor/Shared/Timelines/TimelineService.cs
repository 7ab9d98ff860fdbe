/*
 * Stores timelines as documents in the document database, each tied to its own change log in the
 * change-log database, and rebuilds Timeline objects by joining the two. Reads fetch the document
 * by key, then its change log, and hand both to CreateTimeline. Writes go in the order
 * environment, change log, document, so that a new document can carry its change log's key.
 * Creating checks the key first, and if the insert still fails it deletes the new change log
 * before reporting a conflict. AddChangesAsync compares an expected last change id with the change
 * log's committed end to detect other writers.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CyveTor.Server.Migrator.Migration.Target.Dto;
using Oblatix.CyveTor.Shared.DocumentDb;
using Oblatix.CyveTor.Shared.Logging;
using Oblatix.CyveTor.Shared.SystemInformation;
using Oblatix.CyveTor.Shared.Timelines.Caching;
using Oblatix.CyveTor.Shared.Timelines.ChangeLogs;
using Oblatix.CyveTor.Shared.Timelines.ChangeLogs.Schema;
using Oblatix.CyveTor.Shared.Timelines.Diagnostics;

namespace Oblatix.CyveTor.Shared.Timelines
{
    /// <summary>
    /// Timelines as Timeline documents keyed by timeline key and owned by the owner's id, each with
    /// its public change log; the environments that clients report are saved on the way.
    /// </summary>
    public class TimelineService : ITimelineService, ITimelineCache
    {
        private readonly DocumentDatabase _documentDatabase;
        /// <summary>
        /// Holds the change logs whose keys the documents store in PublicChangeLog.
        /// </summary>
        private readonly ChangeLogDatabase _changeLogDatabase;
        /// <summary>
        /// Receives each environment a client reports, saved before creates and before change
        /// additions.
        /// </summary>
        private readonly TimelineEnvironmentDatabase _timelineEnvironmentDatabase;

        public TimelineService(DocumentDatabase documentDatabase, ChangeLogDatabase changeLogDatabase, TimelineEnvironmentDatabase timelineEnvironmentDatabase)
        {
            _documentDatabase = documentDatabase;
            _changeLogDatabase = changeLogDatabase;
            _timelineEnvironmentDatabase = timelineEnvironmentDatabase;
            // Maps TimelineDto to a stored document. Key, owner and timestamp are kept in the
            // document's metadata rather than its body, and the metadata callback copies them back
            // onto each DTO that is read. The timestamp for a write is derived from the current
            // one by parsing it as a RandomSequence and taking Next.
            _documentDatabase.Configure(DocumentConfiguration.Create<TimelineDto>()
                .SetDocumentType("Timeline")
                .SetComputedId(a => a.TimelineKey)
                .SetOwner(a => a.OwnerId, true)
                .SetComputedTimestamp(a => a.Timestamp, a => RandomSequence.Parse(a).Next().Format())
                .DoNotSerialize(a => a.TimelineKey)
                .DoNotSerialize(a => a.OwnerId)
                .DoNotSerialize(a => a.Timestamp)
                .SetUpdateDocumentMetadata((a, m) =>
                {
                    a.TimelineKey = m.Id;
                    // Owner metadata is text, so int.Parse with the invariant culture turns it
                    // back into the numeric owner id; it throws if the text is not a number.
                    a.OwnerId = int.Parse(m.Owner, CultureInfo.InvariantCulture);
                    a.Timestamp = m.Timestamp;
                    return a;
                }));
        }

        /// <summary>
        /// Blocks the calling thread until every timeline is loaded.
        /// </summary>
        public Timeline[] Timelines => GetTimelinesAsync(CancellationToken.None).GetAwaiter().GetResult();

        public async Task<Timeline[]> GetTimelinesAsync(CancellationToken cancellationToken)
        {
            // Reads all timeline documents, then all of their change logs in one batch call, keyed
            // by ChangeLogKey. ToDictionary throws if two returned logs share a key.
            var dtos = await _documentDatabase.GetAsync<TimelineDto>(DocumentQuery.All, cancellationToken).ConfigureAwait(false);
            var changeLogs = (await _changeLogDatabase.GetAsync(dtos.Select(a => a.PublicChangeLog.ChangeLogKey).ToArray(), cancellationToken).ConfigureAwait(false))
                .ToDictionary(a => a.ChangeLogKey);
            // A document whose change log was not returned still maps; it passes a null change log
            // to CreateTimeline.
            return dtos.Select(a => CreateTimeline(a, changeLogs.GetValueOrDefault(a.PublicChangeLog.ChangeLogKey))).ToArray();
        }

        public async Task<Timeline> GetTimelineAsync(string timelineKey, CancellationToken cancellationToken)
        {
            var dto = await GetDtoAsync(timelineKey, cancellationToken).ConfigureAwait(false);
            // A missing key gives null instead of an exception, unlike AddChangesAsync and
            // GetNewPublicChangesAsync.
            return dto == null ? null : CreateTimeline(dto, await _changeLogDatabase.GetAsync(dto.PublicChangeLog.ChangeLogKey, cancellationToken).ConfigureAwait(false));
        }

        public async Task<Timeline> CreateTimelineAsync(CreateTimeline createTimeline, CancellationToken cancellationToken)
        {
            // Returns early for a key that already exists; the catch below covers a create that
            // slips past this check.
            if (await GetDtoAsync(createTimeline.TimelineKey, cancellationToken).ConfigureAwait(false) != null)
                throw new DBConcurrencyException($"Timeline '{createTimeline.TimelineKey}' already exists.");

            // The environment is saved before any timeline data is written.
            await _timelineEnvironmentDatabase.SaveAsync(createTimeline.Environment, cancellationToken).ConfigureAwait(false);
            // The change log is made first so that the document can store its key.
            var changeLog = await _changeLogDatabase.CreateAsync(cancellationToken).ConfigureAwait(false);
            // Fills in defaults. A missing PublishKey becomes a new GUID written as 32 hex digits
            // without dashes, a null Environment leaves EnvironmentId null, a null
            // UpdateEnvironment leaves LastUpdate null, and the protocol is always Changes. Schema
            // must be set, because its Type is read.
            var dto = new TimelineDto
            {
                TimelineKey = createTimeline.TimelineKey,
                OwnerId = createTimeline.OwnerId,
                PublishKey = createTimeline.PublishKey ?? Guid.NewGuid().ToString("N"),
                EnvironmentId = createTimeline.Environment?.EnvironmentId,
                Name = createTimeline.Name,
                Schema = TargetTimelineSchemaDto.CreateFrom(createTimeline.Schema.Type),
                PublicChangeLog = new TargetTimelineChangeLogDto { ChangeLogKey = changeLog.ChangeLogKey },
                UpdateProtocol = TimelineUpdateProtocolParser.Format(TimelineUpdateProtocol.Changes),
                LastUpdate = CreateLastUpdate(createTimeline.UpdateEnvironment),
                Properties = createTimeline.Properties
            };

            try
            {
                // The DTO that CreateAsync returns replaces the local one and supplies the
                // result's fields, Timestamp included.
                dto = await _documentDatabase.CreateAsync(dto, cancellationToken).ConfigureAwait(false);
            }
            catch (DbException ex)
            {
                // Another request created the key since the check above.
                await _changeLogDatabase.DeleteAsync(changeLog.ChangeLogKey, cancellationToken).ConfigureAwait(false);
                // Uses the same exception type as the pre-check, with the database error as the
                // inner exception, so callers see one kind of conflict either way.
                throw new DBConcurrencyException($"Timeline '{createTimeline.TimelineKey}' already exists.", ex);
            }
            return CreateTimeline(dto, changeLog);
        }

        /// <summary>
        /// Deleting a missing or null key just returns, so repeated calls change nothing.
        /// </summary>
        public async Task DeleteTimelineAsync(string timelineKey, string reason, SystemEnvironment environment, CancellationToken cancellationToken)
        {
            var dto = await GetDtoAsync(timelineKey, cancellationToken).ConfigureAwait(false);
            if (dto == null)
                return;

            // Deletes the document first, then its change log. The log line records the reason and
            // the environment id, which is empty when environment is null.
            await _documentDatabase.DeleteAsync(dto, cancellationToken).ConfigureAwait(false);
            await _changeLogDatabase.DeleteAsync(dto.PublicChangeLog.ChangeLogKey, cancellationToken).ConfigureAwait(false);
            ApplicationLog.WriteInfo($"Timeline '{timelineKey}' deleted ({reason}), environment: {environment?.EnvironmentId}.");
        }

        /// <summary>
        /// Only the key of timeline is used; the document and change log are read fresh from the
        /// store.
        /// </summary>
        public async Task<Timeline> AddChangesAsync(Timeline timeline, Change[] changes, RandomSequence expectedLastChangeId, SystemEnvironment environment,
            bool updateLastUpdate, CancellationToken cancellationToken)
        {
            var dto = await GetDtoAsync(timeline.TimelineKey, cancellationToken).ConfigureAwait(false) ?? throw new TimelineNotFoundException(timeline.TimelineKey);
            var changeLog = await _changeLogDatabase.GetAsync(dto.PublicChangeLog.ChangeLogKey, cancellationToken).ConfigureAwait(false);
            // With an expected id, the change log's last committed id must equal it; otherwise a
            // conflict is thrown and nothing is written. A null expected id skips the check.
            if (expectedLastChangeId != null && !Equals(expectedLastChangeId, RandomSequence.Parse(changeLog.CommitedRange?.To)))
                throw new DBConcurrencyException($"Timeline '{timeline.TimelineKey}' has other changes than expected.");

            await _timelineEnvironmentDatabase.SaveAsync(environment, cancellationToken).ConfigureAwait(false);
            // The returned change log carries the new committed end, which the result uses.
            changeLog = await _changeLogDatabase.AddChangesAsync(changeLog, changes, cancellationToken).ConfigureAwait(false);
            // LastUpdate and the document are rewritten only on request; with a null environment,
            // LastUpdate becomes null.
            if (updateLastUpdate)
            {
                dto.LastUpdate = CreateLastUpdate(environment);
                dto = await _documentDatabase.UpdateAsync(dto, cancellationToken).ConfigureAwait(false);
            }
            return CreateTimeline(dto, changeLog);
        }

        /// <summary>
        /// Returns at most maxChangeCount changes after afterChangeId, together with the timeline
        /// built from the same change log read.
        /// </summary>
        public async Task<TimelineChanges> GetNewPublicChangesAsync(string timelineKey, RandomSequence afterChangeId, int maxChangeCount, CancellationToken cancellationToken)
        {
            var dto = await GetDtoAsync(timelineKey, cancellationToken).ConfigureAwait(false) ?? throw new TimelineNotFoundException(timelineKey);
            var changeLog = await _changeLogDatabase.GetAsync(dto.PublicChangeLog.ChangeLogKey, cancellationToken).ConfigureAwait(false);
            var changes = await _changeLogDatabase.GetChangesAsync(changeLog, afterChangeId, maxChangeCount, cancellationToken).ConfigureAwait(false);
            return new TimelineChanges(CreateTimeline(dto, changeLog), changes);
        }

        /// <summary>
        /// A null key returns null without a query. SingleOrDefault gives null when nothing matches
        /// and throws if more than one document has the id.
        /// </summary>
        private async Task<TimelineDto> GetDtoAsync(string timelineKey, CancellationToken cancellationToken) =>
            timelineKey == null ? null : (await _documentDatabase.GetAsync<TimelineDto>(DocumentQuery.All.WithIds(timelineKey), cancellationToken).ConfigureAwait(false)).SingleOrDefault();

        private static TimelineLastUpdate CreateLastUpdate(SystemEnvironment environment) =>
            environment == null ? null : new TimelineLastUpdate { UpdatedUtcTime = DateTime.UtcNow, Environment = environment };

        /// <summary>
        /// Follows BaseSchema recursively until it is null, so a schema with one base gives a
        /// two-level chain. Version.Parse turns text like "1.2" into major 1 and minor 2, and
        /// throws on malformed text.
        /// </summary>
        private static ChangeLogSchemaType CreateSchemaType(TargetTimelineSchemaDto dto) =>
            dto == null ? null : new ChangeLogSchemaType(dto.Name, Version.Parse(dto.Version), CreateSchemaType(dto.BaseSchema));

        /// <summary>
        /// Joins the document and its change log. The last change id comes from the log's
        /// CommitedRange.To, and a null change log or range passes null to RandomSequence.Parse. A
        /// missing UpdateProtocol reads as Changes. Properties become a dictionary by Name, empty
        /// when null; duplicate names make ToDictionary throw.
        /// </summary>
        private static Timeline CreateTimeline(TimelineDto dto, ChangeLogDto changeLog) => new Timeline(dto.TimelineKey, dto.PublishKey, dto.OwnerId, dto.EnvironmentId, dto.Name,
            new ChangeLogSchema(CreateSchemaType(dto.Schema)),
            new TimelineChangeLog(dto.PublicChangeLog.ChangeLogKey, RandomSequence.Parse(changeLog?.CommitedRange?.To), null),
            TimelineUpdateProtocolParser.Parse(dto.UpdateProtocol), dto.LastUpdate, RandomSequence.Parse(dto.Timestamp),
            (dto.Properties ?? new TimelineProperty[0]).ToDictionary(a => a.Name));
    }
}
