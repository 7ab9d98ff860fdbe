using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CyveTor.Server.Migrator.Migration.Target;
using CyveTor.Server.Migrator.Migration.Target.Dto;
using Newtonsoft.Json;
using Oblatix.CyveTor.Shared.Databases;
using Oblatix.CyveTor.Shared.DocumentDb;
using Oblatix.CyveTor.Shared.DocumentDb.Sql;

namespace Oblatix.CyveTor.Shared.Timelines.ChangeLogs
{
    /// <summary>
    /// Change logs as the migration part writes them: a ChangeLog document and, per change log, a
    /// content table of batches (ValueSerializer.SerializeChanges) and a change table pointing
    /// each batch's last sequence at its content. Only changes up to the document's committed
    /// range are read, so a batch whose document update failed stays unseen and is replaced by
    /// the next one.
    /// </summary>
    public class ChangeLogDatabase
    {
        private readonly DocumentDatabase _documentDatabase;
        private readonly MsSqlDatabase _database;

        public ChangeLogDatabase(DocumentDatabase documentDatabase, MsSqlDatabase database)
        {
            _documentDatabase = documentDatabase;
            _database = database;
            _documentDatabase.Configure(DocumentConfiguration.Create<ChangeLogDto>()
                .SetDocumentType("ChangeLog")
                .SetComputedId(a => a.ChangeLogKey)
                .SetComputedTimestamp(a => a.Timestamp, a => RandomSequence.Parse(a).Next().Format())
                .DoNotSerialize(a => a.ChangeLogKey)
                .DoNotSerialize(a => a.Timestamp)
                .SetUpdateDocumentMetadata((a, m) =>
                {
                    a.ChangeLogKey = m.Id;
                    a.Timestamp = m.Timestamp;
                    return a;
                }));
        }

        public async Task<ChangeLogDto> CreateAsync(CancellationToken cancellationToken)
        {
            // Thirty-two hex digits with no dashes, used as the suffix of both table names.
            var changeLogKey = Guid.NewGuid().ToString("N");
            using (var connection = await _database.OpenConnectionAsync(cancellationToken).ConfigureAwait(false))
            {
                // Each change log has its own pair of tables, made before its document.
                await connection.ExecuteNonQueryAsync($"create table {ChangeTable(changeLogKey)} (LastSequence bigint not null primary key, ContentId bigint not null)", cancellationToken).ConfigureAwait(false);
                await connection.ExecuteNonQueryAsync($"create table {ContentTable(changeLogKey)} (ContentId bigint not null primary key, Content varbinary(max) not null)", cancellationToken).ConfigureAwait(false);
            }
            return await _documentDatabase.CreateAsync(new ChangeLogDto { ChangeLogKey = changeLogKey }, cancellationToken).ConfigureAwait(false);
        }

        public async Task<ChangeLogDto> GetAsync(string changeLogKey, CancellationToken cancellationToken) =>
            (await GetAsync(new[] { changeLogKey }, cancellationToken).ConfigureAwait(false)).SingleOrDefault();

        public Task<ChangeLogDto[]> GetAsync(string[] changeLogKeys, CancellationToken cancellationToken) =>
            _documentDatabase.GetAsync<ChangeLogDto>(DocumentQuery.All.WithIds(changeLogKeys), cancellationToken);

        /// <summary>
        /// Gives the changes the ids after the last committed one (a new series for the first
        /// batch) and commits them as one batch; DBConcurrencyException when the change log changed
        /// since it was read.
        /// </summary>
        public async Task<ChangeLogDto> AddChangesAsync(ChangeLogDto changeLog, Change[] changes, CancellationToken cancellationToken)
        {
            // Nothing is written and the document's timestamp stays as read.
            if (changes.Length == 0)
                return changeLog;

            // Null before the first batch.
            var lastChangeId = RandomSequence.Parse(changeLog.CommitedRange?.To);
            var changeId = lastChangeId?.Next() ?? RandomSequence.CreateNew();
            // Ids are consecutive within one series. If the first id has sequence 8, three changes
            // get 8, 9 and 10 with the same Random.
            var numbered = changes.Select((a, i) => a.WithChangeId(new RandomSequence(changeId.Random, changeId.Sequence + i))).ToArray();
            // The last sequence keys both the content row and the change row.
            var last = numbered.Last().ChangeId;
            var content = ValueSerializer.SerializeChanges(numbered.Select(a => new TargetChangeDto { ChangeId = a.ChangeId.Format(), ChangeType = a.ChangeType, EntityType = a.EntityType, EntityId = a.EntityId, Values = a.Values }).ToArray());

            using (var connection = await _database.OpenConnectionAsync(cancellationToken).ConfigureAwait(false))
            {
                // 0 for the first batch, so every row is deleted. Rows past the committed sequence
                // come from a batch whose document update failed; removing them keeps the inserts
                // below from hitting the primary keys.
                var committed = new[] { DbQueryParameter.Create("Committed", lastChangeId?.Sequence ?? 0) };
                await connection.ExecuteNonQueryAsync($"delete from {ChangeTable(changeLog.ChangeLogKey)} where LastSequence > @Committed", committed, cancellationToken).ConfigureAwait(false);
                // Content ids equal their batch's last sequence, so the same bound applies.
                await connection.ExecuteNonQueryAsync($"delete from {ContentTable(changeLog.ChangeLogKey)} where ContentId > @Committed", committed, cancellationToken).ConfigureAwait(false);
                // One row holds the whole batch.
                await connection.ExecuteNonQueryAsync($"insert into {ContentTable(changeLog.ChangeLogKey)} (ContentId, Content) values (@Id, @Content)",
                    new[] { DbQueryParameter.Create("Id", last.Sequence), DbQueryParameter.Create("Content", content) }, cancellationToken).ConfigureAwait(false);
                // The change row points at the content row with the same id.
                await connection.ExecuteNonQueryAsync($"insert into {ChangeTable(changeLog.ChangeLogKey)} (LastSequence, ContentId) values (@Id, @Id)",
                    new[] { DbQueryParameter.Create("Id", last.Sequence) }, cancellationToken).ConfigureAwait(false);
            }

            // From is set only by the first batch. ContentSize adds up the stored bytes of all
            // batches.
            changeLog.CommitedRange = new RandomSequenceRangeDto { From = changeLog.CommitedRange?.From ?? changeId.Format(), To = last.Format() };
            changeLog.Sequence = last.Sequence;
            changeLog.ContentSize += content.Length;
            // This update commits the batch. Until it succeeds, readers stop at the old To.
            return await _documentDatabase.UpdateAsync(changeLog, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// At most maxChangeCount committed changes after the given id, all of them when the id is
        /// null or of another series.
        /// </summary>
        public async Task<Change[]> GetChangesAsync(ChangeLogDto changeLog, RandomSequence afterChangeId, int maxChangeCount, CancellationToken cancellationToken)
        {
            // Without a committed range the log is empty.
            var lastChangeId = RandomSequence.Parse(changeLog.CommitedRange?.To);
            if (lastChangeId == null)
                return new Change[0];

            // An id of another series counts as no id, so reading starts at the beginning.
            var after = afterChangeId != null && afterChangeId.Random == lastChangeId.Random ? afterChangeId.Sequence : 0;
            using (var connection = await _database.OpenConnectionAsync(cancellationToken).ConfigureAwait(false))
            {
                // Rows past @Last belong to an uncommitted batch and are not read.
                var rows = await connection.QueryAsync($"select c.Content from {ChangeTable(changeLog.ChangeLogKey)} ch join {ContentTable(changeLog.ChangeLogKey)} c on c.ContentId = ch.ContentId " +
                    "where ch.LastSequence > @After and ch.LastSequence <= @Last order by ch.LastSequence",
                    new[] { DbQueryParameter.Create("After", after), DbQueryParameter.Create("Last", lastChangeId.Sequence) }, cancellationToken).ConfigureAwait(false);
                // A batch can start before the given id, so changes are filtered one by one: with
                // after 9, a batch 8–10 gives only 10. Take counts after the filter, in sequence
                // order.
                return rows.SelectMany(a => JsonConvert.DeserializeObject<TargetChangeDto[]>(Unzip((byte[])a[0])))
                    .Select(a => new Change(RandomSequence.Parse(a.ChangeId), a.ChangeType, a.EntityType, a.EntityId, a.Values))
                    .Where(a => a.ChangeId.Sequence > after)
                    .Take(maxChangeCount)
                    .ToArray();
            }
        }

        public async Task DeleteAsync(string changeLogKey, CancellationToken cancellationToken)
        {
            using (var connection = await _database.OpenConnectionAsync(cancellationToken).ConfigureAwait(false))
            {
                // The tables are dropped before the document is deleted.
                await connection.ExecuteNonQueryAsync($"drop table {ChangeTable(changeLogKey)}", cancellationToken).ConfigureAwait(false);
                await connection.ExecuteNonQueryAsync($"drop table {ContentTable(changeLogKey)}", cancellationToken).ConfigureAwait(false);
            }
            await _documentDatabase.DeleteAsync<ChangeLogDto>(DocumentQuery.All.WithIds(changeLogKey), cancellationToken).ConfigureAwait(false);
        }

        // Change log keys are made here as GUIDs ("N"), so they are safe in table names.
        private static string ChangeTable(string changeLogKey) => "ChangeLogChange_" + changeLogKey;

        /// <summary>
        /// Uses the same key rule as ChangeTable.
        /// </summary>
        private static string ContentTable(string changeLogKey) => "ChangeLogContent_" + changeLogKey;

        /// <summary>
        /// Content is gzip of the UTF-8 JSON array of TargetChangeDto.
        /// </summary>
        private static string Unzip(byte[] content)
        {
            using (var reader = new StreamReader(new GZipStream(new MemoryStream(content), CompressionMode.Decompress), Encoding.UTF8))
                return reader.ReadToEnd();
        }
    }
}
