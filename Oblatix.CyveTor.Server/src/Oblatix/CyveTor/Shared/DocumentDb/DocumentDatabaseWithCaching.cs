/*
 * Serves typed documents from an in-memory dictionary keyed by id, loaded as DTOs and converted
 * through the configuration's delegates. Every cached read, and every write's cache update, goes
 * through WithDocumentsAsync. It holds one AsyncLock, loads the dictionary on first use and, once
 * the interval has passed, asks IsCurrentAsync whether to reload. Writes reach the database first;
 * only then is the converted result put into or removed from the dictionary. GetStoredAsync is the
 * one read that bypasses both the dictionary and the lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Shared.AsyncHelpers;

namespace Oblatix.CyveTor.Shared.DocumentDb
{
    /// <summary>
    /// Keeps all documents of one type in memory. Writes through it update the cache; once the
    /// invalidation interval has passed, the stored timestamps are compared with the cached ones and
    /// everything is read again if any differ, so changes made elsewhere show up after at most
    /// that interval.
    /// </summary>
    public class DocumentDatabaseWithCaching<TDocument, TId, TDto>
    {
        private readonly DocumentDatabase _documentDatabase;
        private readonly DocumentDatabaseWithCachingConfiguration<TDocument, TId, TDto> _configuration;
        /// <summary>
        /// Serialises loading and every access to _documents and _checkedUtcTime, so a reload
        /// cannot replace the dictionary while another caller is changing it.
        /// </summary>
        private readonly AsyncLock _lock = new AsyncLock();
        /// <summary>
        /// Null until the first access loads it; after that it is only ever replaced whole on
        /// reload and never set back to null.
        /// </summary>
        private Dictionary<TId, TDocument> _documents;
        /// <summary>
        /// Starts at DateTime's default, which has no effect because a null _documents forces the
        /// first load anyway.
        /// </summary>
        private DateTime _checkedUtcTime;

        public DocumentDatabaseWithCaching(DocumentDatabase documentDatabase, DocumentDatabaseWithCachingConfiguration<TDocument, TId, TDto> configuration)
        {
            _documentDatabase = documentDatabase;
            _configuration = configuration;
        }

        public async Task<TDocument[]> GetAllAsync(CancellationToken cancellationToken)
        {
            // ToArray takes the values while the lock is held, so later changes to the dictionary
            // don't show in the returned array.
            return await WithDocumentsAsync(a => a.Values.ToArray(), cancellationToken).ConfigureAwait(false);
        }

        public async Task<TDocument> GetSingleAsync(TId id, CancellationToken cancellationToken)
        {
            // An id that is not cached yields default(TDocument), which is null for reference
            // types.
            return await WithDocumentsAsync(a => a.GetValueOrDefault(id), cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// The document as stored, read past the cache, whose documents callers may have changed;
        /// null when none is stored.
        /// </summary>
        public async Task<TDocument> GetStoredAsync(TId id, CancellationToken cancellationToken)
        {
            // The query is narrowed to the one id; SingleOrDefault gives null for no match and
            // throws if more than one row comes back.
            var dtos = await _documentDatabase.GetAsync<TDto>(DocumentQuery.All.WithIds(_configuration.IdToString(id)), cancellationToken).ConfigureAwait(false);
            return dtos.Select(_configuration.DtoToDocument).SingleOrDefault();
        }

        public async Task<TDocument> CreateAsync(TDocument document, CancellationToken cancellationToken)
        {
            // The DTO returned by the database, not the argument, is converted and cached, so the
            // cached entry carries what the store returned, including the timestamp IsCurrentAsync
            // later compares.
            var created = _configuration.DtoToDocument(await _documentDatabase.CreateAsync(_configuration.DocumentToDto(document), cancellationToken).ConfigureAwait(false));
            // The indexer adds or replaces by id, and the assignment's value is what gets
            // returned. If this call is the cache's first load, the reload already holds the new
            // document and the assignment just overwrites it.
            return await WithDocumentsAsync(a => a[_configuration.IdFromDocument(created)] = created, cancellationToken).ConfigureAwait(false);
        }

        public async Task<TDocument> UpdateAsync(TDocument document, CancellationToken cancellationToken)
        {
            var updated = _configuration.DtoToDocument(await _documentDatabase.UpdateAsync(_configuration.DocumentToDto(document), cancellationToken).ConfigureAwait(false));
            // Replaces the cached entry by id, or adds it if the cache did not hold that id.
            return await WithDocumentsAsync(a => a[_configuration.IdFromDocument(updated)] = updated, cancellationToken).ConfigureAwait(false);
        }

        public async Task DeleteAsync(TDocument document, CancellationToken cancellationToken)
        {
            // The database delete runs first; if it throws, the cache still holds the document.
            await _documentDatabase.DeleteAsync(_configuration.DocumentToDto(document), cancellationToken).ConfigureAwait(false);
            // Dictionary.Remove returns false and changes nothing when the id is not cached.
            await WithDocumentsAsync(a => a.Remove(_configuration.IdFromDocument(document)), cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Runs under the lock, after reading the documents again when they may be stale.
        /// </summary>
        private async Task<TResult> WithDocumentsAsync<TResult>(Func<Dictionary<TId, TDocument>, TResult> action, CancellationToken cancellationToken)
        {
            using (await _lock.LockAsync(cancellationToken).ConfigureAwait(false))
            {
                // Example: with a five-minute interval, a call three minutes after the last check
                // skips both database reads, while a call six minutes after goes on to check
                // timestamps.
                if (_documents == null || DateTime.UtcNow - _checkedUtcTime > _configuration.CacheInvalidationInterval)
                {
                    // The timestamp-only read runs first, so the full read of every document
                    // happens only on a first load or a mismatch.
                    if (_documents == null || !await IsCurrentAsync(cancellationToken).ConfigureAwait(false))
                    {
                        var dtos = await _documentDatabase.GetAsync<TDto>(DocumentQuery.All, cancellationToken).ConfigureAwait(false);
                        // ToDictionary throws on a duplicate id before the assignment. The old
                        // dictionary and _checkedUtcTime then stay as they were, and the next call
                        // tries again.
                        _documents = dtos.Select(_configuration.DtoToDocument).ToDictionary(_configuration.IdFromDocument);
                    }
                    // Set whether or not a reload happened, so a cache just confirmed current
                    // waits another full interval before the next check.
                    _checkedUtcTime = DateTime.UtcNow;
                }
                return action(_documents);
            }
        }

        private async Task<bool> IsCurrentAsync(CancellationToken cancellationToken)
        {
            var timestamps = await _documentDatabase.GetTimestampsAsync<TDto>(DocumentQuery.All, cancellationToken).ConfigureAwait(false);
            // Equal counts plus every stored id being found in the cache means no document was
            // added or removed. Example: three stored and three cached, but one stored id missing
            // from the cache, means one was deleted and another added, so everything is read
            // again. A cached document whose timestamp is null formats to null and so differs from
            // any non-null stored timestamp.
            return timestamps.Length == _documents.Count && timestamps.All(a =>
                _documents.TryGetValue(_configuration.IdFromDto(a.Id), out var document) &&
                _configuration.TimestampFromDocument(document)?.Format() == a.Timestamp);
        }
    }
}
