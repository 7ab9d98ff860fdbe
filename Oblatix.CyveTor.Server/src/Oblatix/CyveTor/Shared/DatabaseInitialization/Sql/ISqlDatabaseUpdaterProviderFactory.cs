/*
 * Builds a database provider from SQL connection details.
 */
using Oblatix.CyveTor.Shared.DocumentDb.Sql;

namespace Oblatix.CyveTor.Shared.DatabaseInitialization.Sql
{
    public interface ISqlDatabaseUpdaterProviderFactory
    {
        IDatabaseUpdaterProvider Create(SqlConnectionInfo connectionInfo);
    }
}
