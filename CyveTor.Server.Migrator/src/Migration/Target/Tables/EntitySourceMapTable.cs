/*
 * Defines the four columns of a named entity source map table, relating an entity type and string
 * source id to an integer entity id and its current change sequence.
 */
using CyveTor.Server.Migrator.Infrastructure.Database;

namespace CyveTor.Server.Migrator.Migration.Target.Tables
{
    public static class EntitySourceMapTable
    {
        private static readonly DbColumn[] EntitySourceMapTableColumns =
        {
            DbColumn.Create<int>("EntityTypeId"),
            DbColumn.Create<string>("EntitySourceId"),
            DbColumn.Create<int>("EntityId"),
            DbColumn.Create<int>("CurrentChangeSequence"),
        };

        public static DbTable Table(string tableName) => DbTable.Create(tableName, EntitySourceMapTableColumns);
    }
}
