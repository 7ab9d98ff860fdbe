/*
 * Holds screenshot record DTOs in memory under their computed id, in an LruCache constructed with
 * a one-hour time span. Reads compare the cached timestamp with the stored one and reload through
 * a caller-supplied function on a mismatch. Writes and removals share one lock, and an update
 * never replaces an entry whose timestamp is equal or newer.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.DocumentDb;

namespace Oblatix.CyveTor.Server.Screenshots
{
    public class ScreenshotsDatabaseCache
    {
        private readonly object _updateLock = new object();

        private readonly LruCache<string, ScreenshotDocumentDto> _documentById =
            new LruCache<string, ScreenshotDocumentDto>(null, TimeSpan.FromHours(1), null, null);

        public async Task<ScreenshotDocumentDto> GetOrUpdateDocumentAsync(string documentId, DocumentTimestamp timestamp,
            Func<string, CancellationToken, Task<ScreenshotDocumentDto>> getDocumentFunc, CancellationToken cancellationToken)
        {
            var document = _documentById.GetValueOrDefault(documentId);

            // Reload when nothing is cached, no stored timestamp was given, or the cached
            // timestamp differs from it. This check runs outside the lock.
            if (document == null || timestamp == null || document.Timestamp != timestamp.Timestamp)
            {
                document = await getDocumentFunc(documentId, cancellationToken).ConfigureAwait(false);

                if (document != null)
                {
                    UpdateDocument(documentId, document);
                }
                else if (_documentById.ContainsKey(documentId))
                {
                    DeleteDocument(documentId);
                }
            }

            return document;
        }

        public void UpdateDocument(string documentId, ScreenshotDocumentDto document)
        {
            lock (_updateLock)
            {
                var existing = _documentById.GetValueOrDefault(documentId);

                // A stale write loses. If the cached entry has timestamp T2 and a write arrives
                // carrying T1 that is not newer, the cached T2 entry stays in place.
                if (existing != null && RandomSequence.Parse(existing.Timestamp).IsEqualOrGreaterThan(RandomSequence.Parse(document.Timestamp)))
                {
                    return;
                }

                _documentById[documentId] = document;
            }
        }

        public void DeleteDocument(string documentId)
        {
            lock (_updateLock)
            {
                _documentById.Remove(documentId);
            }
        }
        
        public void DeleteDocumentsForUser(string userId)
        {
            lock (_updateLock)
            {
                // Keys are matched by the user id parsed from the computed key; the cached DTO is
                // not inspected.
                var keys = _documentById.GetKeys((a, dto) => ScreenshotDocumentDto.GetUserIdFromComputedId(a) == userId);

                foreach (var key in keys)
                {
                    _documentById.Remove(key);
                }
            }
        }
    }
}
