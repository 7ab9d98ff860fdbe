/*
 * Stores one screenshot record per user and environment in a document database, keyed by an id
 * computed from the user and environment ids, and keeps a shared in-memory cache of those records.
 * The constructor registers how records map to stored documents. Single-record reads go through
 * the private GetAsync, which reads the stored timestamp first and lets the cache decide whether
 * the full record must be reloaded. SaveAsync, both DeleteAsync overloads and
 * ReplaceEnvironmentAsync write to the database first and only then update or evict cache entries,
 * so the cache never holds a change the database refused. Results are returned as
 * ScreenshotDocument objects built from the DTOs by DtoToDocument.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.DocumentDb;

namespace Oblatix.CyveTor.Server.Screenshots
{
    public class ScreenshotsDatabase
    {
        private readonly DocumentDatabase _documentDatabase;
        private readonly ScreenshotsDatabaseCache _screenshotsDatabaseCache;

        public ScreenshotsDatabase(DocumentDatabase documentDatabase, ScreenshotsDatabaseCache screenshotsDatabaseCache)
        {
            _documentDatabase = documentDatabase;
            _screenshotsDatabaseCache = screenshotsDatabaseCache;

            // The id is computed from user and environment, the owner is the user, and each new
            // timestamp is the current one parsed as a RandomSequence and advanced by Next. The
            // four fields marked DoNotSerialize are not stored in the document body; the metadata
            // callback restores them on every load.
            _documentDatabase.Configure<ScreenshotDocumentDto>(
                DocumentConfiguration
                    .Create<ScreenshotDocumentDto>()
                    .SetDocumentType("ScreenshotEnvironment")
                    .SetComputedId(a => ScreenshotDocumentDto.CreateComputedId(a.UserId, a.EnvironmentId))
                    .SetComputedTimestamp(a => a.Timestamp, a => RandomSequence.Parse(a).Next().Format())
                    .SetUpdatedUtcTime(s => s.UpdatedUtcTime, false)
                    .SetOwner(s => s.UserId, false)
                    .SetUpdateDocumentMetadata((a, c) =>
                    {
                        a.UserId = c.Owner;
                        // EnvironmentId is not serialized, so it is recovered by splitting the
                        // computed id.
                        a.EnvironmentId = ScreenshotDocumentDto.GetEnvironmentIdFromComputedId(c.Id);
                        // A record stored without a storage id falls back to its environment id.
                        a.StorageId = a.StorageId ?? a.EnvironmentId;
                        a.Timestamp = c.Timestamp;
                        a.UpdatedUtcTime = c.UpdatedUtcTime;
                        return a;
                    })
                    .DoNotSerialize(s => s.UserId)
                    .DoNotSerialize(s => s.EnvironmentId)
                    .DoNotSerialize(s => s.UpdatedUtcTime)
                    .DoNotSerialize(t => t.Timestamp)
            );
        }

        public async Task<ScreenshotDocument[]> GetAllAsync(CancellationToken cancellationToken)
        {
            // A null result from the database passes through as null rather than as an empty
            // array.
            var documents = await _documentDatabase.GetAsync<ScreenshotDocumentDto>(DocumentQuery.All, cancellationToken).ConfigureAwait(false);

            return documents?.Select(DtoToDocument).ToArray();
        }

        public async Task<ScreenshotDocument> GetAsync(string userId, string environmentId, CancellationToken cancellationToken)
        {
            // The timestamp is only needed by SaveAsync; here a missing record yields null,
            // because DtoToDocument maps a null DTO to null.
            var (document, timestamp) = await GetAsync(ScreenshotDocumentDto.CreateComputedId(userId, environmentId), cancellationToken).ConfigureAwait(false);
            return document;
        }

        public async Task<ScreenshotDocument[]> GetByUsersAsync(string[] userIds, CancellationToken cancellationToken)
        {
            // Null or empty input returns an empty array without a database call.
            if (userIds == null || !userIds.Any())
            {
                return new ScreenshotDocument[0];
            }

            var documents = await _documentDatabase.GetAsync<ScreenshotDocumentDto>(DocumentQuery.All.WithOwners(userIds), cancellationToken).ConfigureAwait(false);

            return documents?.Select(DtoToDocument).ToArray();
        }

        public async Task<ScreenshotDocument[]> GetByUserAsync(string userId, CancellationToken cancellationToken)
        {
            var documents = await _documentDatabase.GetAsync<ScreenshotDocumentDto>(DocumentQuery.All.WithOwner(userId), cancellationToken).ConfigureAwait(false);

            return documents?.Select(DtoToDocument).ToArray();
        }

        /// <summary>
        /// Acts as an upsert. An existing record keeps its storage id, so screenshots already
        /// stored under it stay reachable; a new record gets a fresh GUID as its storage id.
        /// </summary>
        public async Task<ScreenshotDocument> SaveAsync(string userId, string environmentId, DateTimeOffset screenshotTime, long sequence, CancellationToken cancellationToken)
        {
            var computedId = ScreenshotDocumentDto.CreateComputedId(userId, environmentId);
            var (document, timestamp) = await GetAsync(computedId, cancellationToken).ConfigureAwait(false);
            var storageId = document == null ? Guid.NewGuid().ToString() : document.StorageId;
            var doc = ScreenshotDocument.Create(userId, environmentId, storageId, screenshotTime, sequence);

            // Timestamp is the value read together with the existing record and stays null when no
            // stored timestamp was found.
            var dto = new ScreenshotDocumentDto
            {
                EnvironmentId = doc.EnvironmentId,
                StorageId = doc.StorageId,
                UserId = doc.UserId,
                ScreenshotTime = doc.ScreenshotTime,
                Sequence = doc.Sequence,
                Timestamp = timestamp?.Timestamp
            };

            // Create or update is chosen by whether a record was found. The returned DTO is the
            // one cached and the source of the result's UpdatedUtcTime.
            dto = document == null ? await _documentDatabase.CreateAsync(dto, cancellationToken).ConfigureAwait(false) : await _documentDatabase.UpdateAsync(dto, cancellationToken).ConfigureAwait(false);
            // The cache keeps its entry unchanged if that entry already has an equal or newer
            // timestamp.
            _screenshotsDatabaseCache.UpdateDocument(computedId, dto);

            doc.SetUpdatedUtcTime(dto.UpdatedUtcTime);
            return doc;
        }

        public async Task DeleteAsync(string userId, string environmentId, CancellationToken cancellationToken)
        {
            var computedId = ScreenshotDocumentDto.CreateComputedId(userId, environmentId);
            await _documentDatabase.DeleteAsync<ScreenshotDocumentDto>(DocumentQuery.All.WithIds(computedId), cancellationToken).ConfigureAwait(false);
            _screenshotsDatabaseCache.DeleteDocument(computedId);
        }

        public async Task DeleteAsync(string userId, CancellationToken cancellationToken)
        {
            // Cache entries are matched by the user id inside their computed key, mirroring the
            // owner filter used on the database.
            await _documentDatabase.DeleteAsync<ScreenshotDocumentDto>(DocumentQuery.All.WithOwner(userId), cancellationToken).ConfigureAwait(false);
            _screenshotsDatabaseCache.DeleteDocumentsForUser(userId);
        }

        /// <summary>
        /// Moves a user's record from one environment id to another while keeping storage id,
        /// screenshot time and sequence, so the stored screenshots follow the record. Throws if the
        /// target already has a record and returns null if the source has none.
        /// </summary>
        public async Task<ScreenshotDocument> ReplaceEnvironmentAsync(string userId, string replaceEnvironmentId, string newEnvironmentId, CancellationToken cancellationToken)
        {
            var newComputedId = ScreenshotDocumentDto.CreateComputedId(userId, newEnvironmentId);

            // The target check runs before the transaction opens, using only timestamps.
            var existing = await _documentDatabase.GetTimestampsAsync<ScreenshotDocumentDto>(
                    DocumentQuery.All.WithIds(newComputedId),
                    cancellationToken)
                .ConfigureAwait(false);

            if (existing.SingleOrDefault() != null)
            {
                throw new InvalidOperationException("Environment is already published!");
            }

            // Delete and create run in one transaction so the record is never missing under both
            // ids or present under both once the commit succeeds.
            using (var transaction = await _documentDatabase.BeginTransactionAsync(cancellationToken).ConfigureAwait(false))
            {
                var oldComputedId = ScreenshotDocumentDto.CreateComputedId(userId, replaceEnvironmentId);
                var documents = await transaction
                    .GetAsync<ScreenshotDocumentDto>(DocumentQuery.All.WithIds(oldComputedId), cancellationToken)
                    .ConfigureAwait(false);

                var documentToUpdate = documents.FirstOrDefault();

                if (documentToUpdate == null)
                {
                    return null;
                }

                // The old record is deleted and a new one created rather than updated, because the
                // id is computed from the environment id and cannot change in place.
                await transaction.DeleteAsync<ScreenshotDocumentDto>(DocumentQuery.All.WithIds(oldComputedId), cancellationToken).ConfigureAwait(false);

                var document = ScreenshotDocument.Create(userId, newEnvironmentId, documentToUpdate.StorageId, documentToUpdate.ScreenshotTime, documentToUpdate.Sequence);

                var dto = new ScreenshotDocumentDto
                {
                    UserId = document.UserId,
                    EnvironmentId = document.EnvironmentId,
                    StorageId = document.StorageId,
                    ScreenshotTime = document.ScreenshotTime,
                    Sequence = document.Sequence
                };

                dto = await transaction.CreateAsync(dto, cancellationToken).ConfigureAwait(false);

                await transaction.CommitAsync(cancellationToken).ConfigureAwait(false);

                // Cache changes wait until after the commit so a failed transaction leaves the
                // cache untouched.
                _screenshotsDatabaseCache.DeleteDocument(oldComputedId);
                _screenshotsDatabaseCache.UpdateDocument(newComputedId, dto);

                document.SetUpdatedUtcTime(dto.UpdatedUtcTime);
                return document;
            }
        }

        /// <summary>
        /// The cheap timestamp query runs first; the full document is fetched through
        /// GetDocumentAsync only when the cache has no entry, no stored timestamp exists, or the
        /// two timestamps differ. With no stored record the timestamp is null, the reload returns
        /// null and any cached entry is evicted.
        /// </summary>
        private async Task<(ScreenshotDocument Document, DocumentTimestamp Timestamp)> GetAsync(string computedId, CancellationToken cancellationToken)
        {
            var timestamps = await _documentDatabase
                .GetTimestampsAsync<ScreenshotDocumentDto>(DocumentQuery.All.WithIds(computedId), cancellationToken)
                .ConfigureAwait(false);

            var timestamp = timestamps.FirstOrDefault();
            var dto = await _screenshotsDatabaseCache.GetOrUpdateDocumentAsync(computedId, timestamp, (s, token) => GetDocumentAsync(s, token), cancellationToken).ConfigureAwait(false);
            var document = DtoToDocument(dto);

            return (document, timestamp);
        }

        /// <summary>
        /// A null DTO maps to null so callers can pass lookup results straight through.
        /// </summary>
        private ScreenshotDocument DtoToDocument(ScreenshotDocumentDto dto)
        {
            if (dto == null)
            {
                return null;
            }

            var document = ScreenshotDocument.Create(dto.UserId, dto.EnvironmentId, dto.StorageId, dto.ScreenshotTime, dto.Sequence);
            document.SetUpdatedUtcTime(dto.UpdatedUtcTime);
            return document;
        }

        private async Task<ScreenshotDocumentDto> GetDocumentAsync(string computedId, CancellationToken token)
        {
            var documents = await _documentDatabase.GetAsync<ScreenshotDocumentDto>(DocumentQuery.All.WithIds(computedId), token).ConfigureAwait(false);
            // Returns the first match, or null when the id has no record.
            return documents.FirstOrDefault();
        }
    }
}
