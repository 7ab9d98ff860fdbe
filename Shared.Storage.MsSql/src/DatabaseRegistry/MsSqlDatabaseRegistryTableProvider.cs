/*
 * Supplies the SQL Server text for the Registry key-value table: its creation script, an existence
 * check, and parameterized insert, read, update and delete statements. Update and delete match on
 * @CurrentTimestamp as well as the key. A row changed since it was read is not touched, and zero
 * rows are affected.
 */
using Oblatix.CyveTor.Shared.DatabaseRegistry;

namespace Shared.Storage.MsSql.DatabaseRegistry
{
    public class MsSqlDatabaseRegistryTableProvider : IDatabaseRegistryTableProvider
    {
        public string CreateScript()
        {
            return DatabaseRegistryScripts.CreateDatabaseRegistry;
        }

        public string TableExistsSql()
        {
            // Matches a base table named Registry in any schema; views are excluded.
            return "select 1 from INFORMATION_SCHEMA.TABLES where table_name = 'Registry' and table_type <> 'view'";
        }

        public string CreateSql()
        {
            return
                "insert into Registry(RegistryKey, Value, Timestamp, UpdatedUtcTime) values(@RegistryKey, @Value, @Timestamp, @UpdatedUtcTime)";
        }

        public string UpdateSql()
        {
            return
                "update Registry set Value = @Value, Timestamp = @Timestamp, UpdatedUtcTime = @UpdatedUtcTime where RegistryKey = @RegistryKey and Timestamp = @CurrentTimestamp";
        }

        public string GetByKeySql()
        {
            return
                "select RegistryKey, Value, Timestamp, UpdatedUtcTime from Registry where RegistryKey = @RegistryKey";
        }

        public string DeleteSql()
        {
            return "delete from Registry where RegistryKey = @RegistryKey and Timestamp = @CurrentTimestamp";
        }

        public string GetByKeyStartSql()
        {
            // No wildcard is added here, so the caller's @RegistryKeyStart must carry one, such as
            // 'app.%'.
            return
                "select RegistryKey, Value, Timestamp, UpdatedUtcTime from Registry where RegistryKey like @RegistryKeyStart";
        }
    }
}
