/*
 * Stores documents of configured types in one Document table on an MsSqlDatabase. Each public
 * method opens its own connection for a single operation through WithConnectionAsync. The internal
 * overloads take any IDatabaseQueryable, so they can also run on the transaction that
 * BeginTransactionAsync hands to DocumentDatabaseTransaction. Every operation looks up the type's
 * DocumentConfiguration for the document type, id, key, owner, timestamp and JSON handling.
 * Created and updated documents are rebuilt from the JSON just written plus the new metadata, so
 * callers get the stored id, timestamp and time without a second query.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Shared.Databases;
using Oblatix.CyveTor.Shared.DocumentDb.Sql;

namespace Oblatix.CyveTor.Shared.DocumentDb
{
    /// <summary>
    /// Documents of every configured type in the Document table, the content as JSON. Each write
    /// stores a new RandomSequence timestamp; an update or delete that finds no row with the
    /// document's id (and, with a computed timestamp, its timestamp) throws DBConcurrencyException.
    /// </summary>
    public class DocumentDatabase
    {
        /// <summary>
        /// (DocumentType, Id) is the primary key, so ids need to be unique only within a type. Key
        /// is NOT NULL, which is why CreateAsync supplies a Guid when no key is configured.
        /// </summary>
        public const string CreateTableScript =
            "create table Document (DocumentType nvarchar(100) not null, Id nvarchar(300) not null, [Key] nvarchar(450) not null, " +
            "IndexValue nvarchar(450) null, Owner nvarchar(450) null, UpdatedUtcTime datetime not null, Timestamp nvarchar(100) null, " +
            "Content nvarchar(max) not null, primary key (DocumentType, Id))";

        private readonly MsSqlDatabase _database;
        /// <summary>
        /// Keyed by CLR type; a later Configure for the same type replaces the earlier
        /// configuration.
        /// </summary>
        private readonly ConcurrentDictionary<Type, object> _configurations = new ConcurrentDictionary<Type, object>();

        public DocumentDatabase(MsSqlDatabase database)
        {
            _database = database;
        }

        public void Configure<T>(DocumentConfiguration<T> configuration)
        {
            _configurations[typeof(T)] = configuration;
        }

        public Task<T[]> GetAsync<T>(DocumentQuery query, CancellationToken cancellationToken)
        {
            // Opens a connection just for this query and disposes it when the task ends.
            return WithConnectionAsync(a => GetAsync<T>(a, query, cancellationToken), cancellationToken);
        }

        public Task<DocumentTimestamp[]> GetTimestampsAsync<T>(DocumentQuery query, CancellationToken cancellationToken)
        {
            return WithConnectionAsync(async a =>
            {
                var parameters = new List<DbQueryParameter>();
                // query.ToSql writes the WHERE condition and fills the parameter list. Because the
                // interpolated string is evaluated before parameters.ToArray(), the array already
                // holds those parameters.
                var rows = await a.QueryAsync($"select Id, Timestamp from Document where {query.ToSql(Configuration<T>().DocumentType, parameters)}",
                    parameters.ToArray(), cancellationToken).ConfigureAwait(false);
                return rows.Select(r => new DocumentTimestamp((string)r[0], (string)r[1])).ToArray();
            }, cancellationToken);
        }

        public Task<T> CreateAsync<T>(T document, CancellationToken cancellationToken)
        {
            return WithConnectionAsync(a => CreateAsync(a, document, cancellationToken), cancellationToken);
        }

        public Task<T> UpdateAsync<T>(T document, CancellationToken cancellationToken)
        {
            return WithConnectionAsync(async a =>
            {
                var configuration = Configuration<T>();
                // This is null when no computed timestamp is configured; the update then matches
                // on id only and stores a fresh timestamp.
                var currentTimestamp = configuration.GetTimestamp(document);
                // With a current timestamp, the next one comes from the configured NextTimestamp
                // instead of being drawn at random.
                var metadata = CreateMetadata(configuration, document, configuration.GetId(document),
                    currentTimestamp == null ? RandomSequence.CreateNew().Format() : configuration.NextTimestamp(currentTimestamp));
                var content = configuration.Serialize(document);
                // coalesce keeps the stored Key when the document supplies none, since a key is
                // generated only on insert; Owner is overwritten, even with null.
                var count = await a.ExecuteNonQueryAsync(
                    "update Document set [Key] = coalesce(@Key, [Key]), Owner = @Owner, UpdatedUtcTime = @UpdatedUtcTime, Timestamp = @Timestamp, " +
                    "Content = @Content where DocumentType = @DocumentType and Id = @Id" + TimestampCondition(currentTimestamp),
                    Parameters(configuration.DocumentType, metadata, content, currentTimestamp), cancellationToken).ConfigureAwait(false);
                // Zero rows means the id no longer exists or, when a timestamp is used, another
                // write happened since the read.
                CheckChanged(count, configuration.DocumentType, metadata.Id);
                // Rebuilding from the content just written lets the read-back properties pick up
                // the new timestamp and time.
                return configuration.Deserialize(content, metadata);
            }, cancellationToken);
        }

        public Task<int> DeleteAsync<T>(DocumentQuery query, CancellationToken cancellationToken)
        {
            return WithConnectionAsync(a => DeleteAsync<T>(a, query, cancellationToken), cancellationToken);
        }

        /// <summary>
        /// Deletes the one document, guarded by its timestamp as an update is.
        /// </summary>
        public Task DeleteAsync<T>(T document, CancellationToken cancellationToken)
        {
            return WithConnectionAsync(async a =>
            {
                var configuration = Configuration<T>();
                var currentTimestamp = configuration.GetTimestamp(document);
                // Only the id is needed; Key, Owner and content go as null parameters and the
                // delete SQL does not use them.
                var metadata = new DocumentMetadata { Id = configuration.GetId(document) };
                var count = await a.ExecuteNonQueryAsync("delete from Document where DocumentType = @DocumentType and Id = @Id" + TimestampCondition(currentTimestamp),
                    Parameters(configuration.DocumentType, metadata, null, currentTimestamp), cancellationToken).ConfigureAwait(false);
                CheckChanged(count, configuration.DocumentType, metadata.Id);
                // The primary key allows at most one match, and zero has already thrown, so this
                // is 1.
                return count;
            }, cancellationToken);
        }

        public async Task<DocumentDatabaseTransaction> BeginTransactionAsync(CancellationToken cancellationToken)
        {
            // Runs at ReadCommitted; the wrapper receives this database so it can call the
            // internal overloads on the transaction.
            return new DocumentDatabaseTransaction(this, await _database.StartTransactionAsync(IsolationLevel.ReadCommitted, cancellationToken).ConfigureAwait(false));
        }

        internal async Task<T[]> GetAsync<T>(IDatabaseQueryable queryable, DocumentQuery query, CancellationToken cancellationToken)
        {
            var configuration = Configuration<T>();
            var parameters = new List<DbQueryParameter>();
            // The column order matters: the Deserialize call below reads positions 0 to 5.
            var rows = await queryable.QueryAsync($"select Id, [Key], Owner, UpdatedUtcTime, Timestamp, Content from Document where {query.ToSql(configuration.DocumentType, parameters)}",
                parameters.ToArray(), cancellationToken).ConfigureAwait(false);
            // Each row is deserialized with its own metadata, so read-back properties carry the
            // stored id, key, owner, time and timestamp.
            return rows.Select(r => configuration.Deserialize((string)r[5], new DocumentMetadata
            {
                Id = (string)r[0], Key = (string)r[1], Owner = (string)r[2], UpdatedUtcTime = (DateTime)r[3], Timestamp = (string)r[4]
            })).ToArray();
        }

        internal async Task<T> CreateAsync<T>(IDatabaseQueryable queryable, T document, CancellationToken cancellationToken)
        {
            var configuration = Configuration<T>();
            // A null id, from SetId on a default value, asks NextIdAsync for the next number
            // within the type.
            var id = configuration.GetId(document) ?? await NextIdAsync(queryable, configuration.DocumentType, cancellationToken).ConfigureAwait(false);
            var metadata = CreateMetadata(configuration, document, id, RandomSequence.CreateNew().Format());
            // A document without a configured key gets a random Guid as text, because the column
            // cannot be null.
            metadata.Key = metadata.Key ?? Guid.NewGuid().ToString();
            var content = configuration.Serialize(document);
            // @CurrentTimestamp is sent as null and the insert does not use it.
            await queryable.ExecuteNonQueryAsync(
                "insert into Document(DocumentType, Id, [Key], Owner, UpdatedUtcTime, Timestamp, Content) values(@DocumentType, @Id, @Key, @Owner, @UpdatedUtcTime, @Timestamp, @Content)",
                Parameters(configuration.DocumentType, metadata, content, null), cancellationToken).ConfigureAwait(false);
            // The returned document carries the assigned id when SetId read-back is on.
            return configuration.Deserialize(content, metadata);
        }

        internal Task<int> DeleteAsync<T>(IDatabaseQueryable queryable, DocumentQuery query, CancellationToken cancellationToken)
        {
            var parameters = new List<DbQueryParameter>();
            // Returns the number of deleted rows; there is no concurrency check here, and zero is
            // a valid result.
            return queryable.ExecuteNonQueryAsync($"delete from Document where {query.ToSql(Configuration<T>().DocumentType, parameters)}", parameters.ToArray(), cancellationToken);
        }

        private DocumentConfiguration<T> Configuration<T>()
        {
            // The dictionary indexer throws KeyNotFoundException if Configure was never called for
            // T.
            return (DocumentConfiguration<T>)_configurations[typeof(T)];
        }

        private async Task<TResult> WithConnectionAsync<TResult>(Func<IDatabaseQueryable, Task<TResult>> action, CancellationToken cancellationToken)
        {
            // The connection is disposed after the action's task completes, including when it
            // throws.
            using (var connection = await _database.OpenConnectionAsync(cancellationToken).ConfigureAwait(false))
            {
                return await action(connection).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Numbers the type's documents 1, 2, 3, ... in the order they are created.
        /// </summary>
        private static async Task<string> NextIdAsync(IDatabaseQueryable queryable, string documentType, CancellationToken cancellationToken)
        {
            // Requires every id of the type to convert to an integer in SQL, since all of them are
            // cast.
            var maxId = await queryable.ExecuteScalarAsync("select max(cast(Id as integer)) from Document where DocumentType = @DocumentType",
                new[] { DbQueryParameter.Create("DocumentType", documentType) }, cancellationToken).ConfigureAwait(false);
            // With no rows, max is NULL and the result is "1"; with ids 1, 2 and 7 it is "8".
            return (maxId is null or DBNull ? 1 : Convert.ToInt64(maxId) + 1).ToString();
        }

        private static DocumentMetadata CreateMetadata<T>(DocumentConfiguration<T> configuration, T document, string id, string timestamp)
        {
            // UpdatedUtcTime is always the current UTC time, whatever the document holds.
            return new DocumentMetadata
            {
                Id = id, Key = configuration.GetKey(document), Owner = configuration.GetOwner(document), Timestamp = timestamp, UpdatedUtcTime = DateTime.UtcNow
            };
        }

        private static string TimestampCondition(string currentTimestamp)
        {
            // An empty condition when there is no timestamp, so the write matches on id alone.
            return currentTimestamp == null ? "" : " and Timestamp = @CurrentTimestamp";
        }

        private static void CheckChanged(int count, string documentType, string id)
        {
            if (count == 0)
            {
                throw new DBConcurrencyException($"Document {documentType} {id} was changed or deleted since it was read.");
            }
        }

        private static DbQueryParameter[] Parameters(string documentType, DocumentMetadata metadata, string content, string currentTimestamp)
        {
            // All eight parameters go with every statement, including ones the SQL does not
            // reference, such as @CurrentTimestamp on insert.
            return new[]
            {
                DbQueryParameter.Create("DocumentType", documentType),
                DbQueryParameter.Create("Id", metadata.Id),
                DbQueryParameter.Create("Key", metadata.Key),
                DbQueryParameter.Create("Owner", metadata.Owner),
                DbQueryParameter.Create("UpdatedUtcTime", metadata.UpdatedUtcTime),
                DbQueryParameter.Create("Timestamp", metadata.Timestamp),
                DbQueryParameter.Create("Content", content),
                DbQueryParameter.Create("CurrentTimestamp", currentTimestamp)
            };
        }
    }
}
