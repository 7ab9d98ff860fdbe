/*
 * Wraps one open SQL transaction so that document reads, creates and deletes run through the
 * shared DocumentDatabase on that transaction's connection. Each call passes the held transaction
 * to the matching DocumentDatabase method. CommitAsync commits synchronously, and Dispose releases
 * the transaction together with its connection.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Shared.DocumentDb.Sql;

namespace Oblatix.CyveTor.Shared.DocumentDb
{
    /// <summary>
    /// Document reads and writes in one transaction; disposing without commit rolls them back.
    /// </summary>
    public class DocumentDatabaseTransaction : IDisposable
    {
        private readonly DocumentDatabase _documentDatabase;
        private readonly MsSqlDatabaseTransaction _transaction;

        public DocumentDatabaseTransaction(DocumentDatabase documentDatabase, MsSqlDatabaseTransaction transaction)
        {
            _documentDatabase = documentDatabase;
            _transaction = transaction;
        }

        public Task<T[]> GetAsync<T>(DocumentQuery query, CancellationToken cancellationToken)
        {
            return _documentDatabase.GetAsync<T>(_transaction, query, cancellationToken);
        }

        public Task<T> CreateAsync<T>(T document, CancellationToken cancellationToken)
        {
            return _documentDatabase.CreateAsync(_transaction, document, cancellationToken);
        }

        public Task<int> DeleteAsync<T>(DocumentQuery query, CancellationToken cancellationToken)
        {
            return _documentDatabase.DeleteAsync<T>(_transaction, query, cancellationToken);
        }

        public Task CommitAsync(CancellationToken cancellationToken)
        {
            // Commit runs synchronously on the SQL transaction, so the returned task is already
            // complete and the token is never looked at.
            _transaction.Commit();
            return Task.CompletedTask;
        }

        public void Dispose()
        {
            // Releases the transaction and then its connection, so no method here may be called
            // after this.
            _transaction.Dispose();
        }
    }
}
