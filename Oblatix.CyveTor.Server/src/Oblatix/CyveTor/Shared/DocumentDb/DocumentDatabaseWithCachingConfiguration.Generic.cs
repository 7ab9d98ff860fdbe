/*
 * Holds the delegates and settings DocumentDatabaseWithCaching needs to convert between documents,
 * DTOs, ids and timestamps, and how long its cache may go unchecked. The properties are init-only,
 * so a configuration cannot change once built.
 */
using System;

namespace Oblatix.CyveTor.Shared.DocumentDb
{
    public class DocumentDatabaseWithCachingConfiguration<TDocument, TId, TDto>
    {
        public DocumentConfiguration<TDto> DocumentConfiguration { get; init; }
        public Func<string, TId> IdFromDto { get; init; }
        public Func<TDto, TDocument> DtoToDocument { get; init; }
        public Func<TDocument, TDto> DocumentToDto { get; init; }
        public Func<TId, string> IdToString { get; init; }
        public Func<TDocument, TId> IdFromDocument { get; init; }
        public Func<TDocument, RandomSequence> TimestampFromDocument { get; init; }
        public TimeSpan CacheInvalidationInterval { get; init; }
    }
}
