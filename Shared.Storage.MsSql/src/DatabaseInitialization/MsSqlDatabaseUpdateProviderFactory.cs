/*
 * Builds one MsSqlDatabaseUpdateProvider per connection, all sharing the MsSqlDatabaseProvider
 * passed in. CloseConnectionPoolAsync on any provider it creates therefore goes to that same
 * object. Create is virtual, so subclasses can return another provider.
 */
using Oblatix.CyveTor.Shared.DatabaseInitialization;
using Oblatix.CyveTor.Shared.DatabaseInitialization.Sql;
using Oblatix.CyveTor.Shared.DocumentDb.Sql;

namespace Shared.Storage.MsSql.DatabaseInitialization
{
    public class MsSqlDatabaseUpdateProviderFactory : ISqlDatabaseUpdaterProviderFactory
    {
        private readonly MsSqlDatabaseProvider _databaseProvider;

        public MsSqlDatabaseUpdateProviderFactory(MsSqlDatabaseProvider databaseProvider)
        {
            _databaseProvider = databaseProvider;
        }

        public virtual IDatabaseUpdaterProvider Create(SqlConnectionInfo connectionInfo)
        {
            return new MsSqlDatabaseUpdateProvider(_databaseProvider, connectionInfo);
        }
    }
}
