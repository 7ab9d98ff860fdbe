/*
 * Opens SQL Server connections from one connection string, either with ADO.NET pooling or with
 * pooling switched off. OpenConnectionAsync returns a connection with no transaction.
 * StartTransactionAsync opens a connection and begins a transaction at the given isolation level,
 * handing both to the returned object to own and dispose.
 */
using System.Data;
using System.Data.SqlClient;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Shared.Databases;

namespace Oblatix.CyveTor.Shared.DocumentDb.Sql
{
    public class MsSqlDatabase
    {
        private readonly SqlConnectionInfo _connectionInfo;
        /// <summary>
        /// False makes OpenAsync rewrite the connection string with Pooling=false, so each
        /// connection is physically closed when disposed.
        /// </summary>
        private readonly bool _pooled;

        public MsSqlDatabase(SqlConnectionInfo connectionInfo, bool pooled)
        {
            _connectionInfo = connectionInfo;
            _pooled = pooled;
        }

        public async Task<IDatabaseConnection> OpenConnectionAsync(CancellationToken cancellationToken)
        {
            return new MsSqlDatabaseConnection(await OpenAsync(cancellationToken).ConfigureAwait(false), null);
        }

        public async Task<MsSqlDatabaseTransaction> StartTransactionAsync(IsolationLevel isolationLevel, CancellationToken cancellationToken)
        {
            var connection = await OpenAsync(cancellationToken).ConfigureAwait(false);
            // The returned object owns both the connection and the transaction, and disposing it
            // releases both.
            return new MsSqlDatabaseTransaction(connection, connection.BeginTransaction(isolationLevel));
        }

        private async Task<SqlConnection> OpenAsync(CancellationToken cancellationToken)
        {
            // The connection string is read only here, so a bad one fails at the first open.
            var connection = new SqlConnection(_pooled
                ? _connectionInfo.ConnectionString
                : new SqlConnectionStringBuilder(_connectionInfo.ConnectionString) { Pooling = false }.ConnectionString);
            try
            {
                await connection.OpenAsync(cancellationToken).ConfigureAwait(false);
                return connection;
            }
            catch
            {
                // A failed or cancelled open disposes the connection, so nothing half-open reaches
                // the caller; the bare throw keeps the original exception and stack.
                connection.Dispose();
                throw;
            }
        }
    }
}
