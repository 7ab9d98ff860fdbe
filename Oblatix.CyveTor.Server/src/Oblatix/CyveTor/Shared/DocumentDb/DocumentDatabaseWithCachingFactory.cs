/*
 * Creates caching wrappers that all share one DocumentDatabase. Before handing each wrapper out,
 * it registers the DTO type's document configuration.
 */
namespace Oblatix.CyveTor.Shared.DocumentDb
{
    public class DocumentDatabaseWithCachingFactory
    {
        private readonly DocumentDatabase _documentDatabase;

        public DocumentDatabaseWithCachingFactory(DocumentDatabase documentDatabase)
        {
            _documentDatabase = documentDatabase;
        }

        /// <summary>
        /// Configures the document database for TDto with the configuration's document
        /// configuration.
        /// </summary>
        public DocumentDatabaseWithCaching<TDocument, TId, TDto> Create<TDocument, TId, TDto>(DocumentDatabaseWithCachingConfiguration<TDocument, TId, TDto> configuration)
        {
            // Runs before the wrapper exists, so the database already holds TDto's configuration
            // when the wrapper's first query is made.
            _documentDatabase.Configure(configuration.DocumentConfiguration);
            return new DocumentDatabaseWithCaching<TDocument, TId, TDto>(_documentDatabase, configuration);
        }
    }
}
