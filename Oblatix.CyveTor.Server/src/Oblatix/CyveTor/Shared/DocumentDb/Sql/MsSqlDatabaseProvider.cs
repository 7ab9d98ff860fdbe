/*
 * Hands out MsSqlDatabase instances for a connection string, pooled or unpooled, and clears the
 * ADO.NET connection pools.
 */
using System.Data.SqlClient;
using System.Threading;
using System.Threading.Tasks;

namespace Oblatix.CyveTor.Shared.DocumentDb.Sql
{
    public class MsSqlDatabaseProvider
    {
        public MsSqlDatabase GetDatabase(SqlConnectionInfo connectionInfo)
        {
            return new MsSqlDatabase(connectionInfo, true);
        }

        public MsSqlDatabase GetNonConnectionPooledDatabase(SqlConnectionInfo connectionInfo)
        {
            return new MsSqlDatabase(connectionInfo, false);
        }

        public Task CloseConnectionPoolAsync(CancellationToken cancellationToken)
        {
            // ClearAllPools clears every pool in the process, not only those of databases from
            // this provider; it runs synchronously, so the token goes unused.
            SqlConnection.ClearAllPools();
            return Task.CompletedTask;
        }
    }
}
