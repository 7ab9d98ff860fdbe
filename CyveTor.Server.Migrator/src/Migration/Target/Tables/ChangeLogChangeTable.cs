/*
 * Defines the two integer columns, LastSequence and ContentId, of a change-log change table whose
 * name the caller supplies.
 */
using CyveTor.Server.Migrator.Infrastructure.Database;

namespace CyveTor.Server.Migrator.Migration.Target.Tables
{
    public static class ChangeLogChangeTable
    {
        private static readonly DbColumn[] ChangeLogChangeTableColumns =
        {
            DbColumn.Create<int>("LastSequence"),
            DbColumn.Create<int>("ContentId"),
        };

        public static DbTable Table(string tableName) => DbTable.Create(tableName, ChangeLogChangeTableColumns);
    }
}
