/*
 * Builds the generic caching configuration from positional arguments, copying each delegate and
 * the interval into its init property.
 */
using System;

namespace Oblatix.CyveTor.Shared.DocumentDb
{
    public static class DocumentDatabaseWithCachingConfiguration
    {
        /// <summary>
        /// updatedUtcTimeFromDocument goes unused: the document database times the documents itself.
        /// </summary>
        public static DocumentDatabaseWithCachingConfiguration<TDocument, TId, TDto> Create<TDocument, TId, TDto>(
            DocumentConfiguration<TDto> documentConfiguration,
            Func<string, TId> idFromDto,
            Func<TDto, TDocument> dtoToDocument,
            Func<TDocument, TDto> documentToDto,
            Func<TId, string> idToString,
            Func<TDocument, TId> idFromDocument,
            Func<TDocument, RandomSequence> timestampFromDocument,
            Func<TDocument, DateTime> updatedUtcTimeFromDocument,
            TimeSpan cacheInvalidationInterval)
        {
            // Nothing is checked here, so a null delegate fails only when the cache first calls
            // it. The interval is copied unchanged; with TimeSpan.Zero any elapsed time exceeds
            // it, so practically every cached access checks timestamps.
            return new DocumentDatabaseWithCachingConfiguration<TDocument, TId, TDto>
            {
                DocumentConfiguration = documentConfiguration,
                IdFromDto = idFromDto,
                DtoToDocument = dtoToDocument,
                DocumentToDto = documentToDto,
                IdToString = idToString,
                IdFromDocument = idFromDocument,
                TimestampFromDocument = timestampFromDocument,
                CacheInvalidationInterval = cacheInvalidationInterval
            };
        }
    }
}
