/*
 * Declares change type codes 1 to 3 and the target database contract. It covers connections,
 * transactions, table checks and row inserts. It also gives per-changeLogKey table names and
 * creation scripts for change, content and source-map tables, plus creation scripts for the
 * registry, sequence and document databases.
 */
using System.Data;
using CyveTor.Server.Migrator.Infrastructure.Database;

namespace CyveTor.Server.Migrator.Migration.Target
{
    public enum ChangeType : byte
    {
        Create = 1,
        Update = 2,
        Delete = 3
    }

    public interface ITargetDatabaseProvider
    {
        IDbConnection OpenConnection();

        IDbTransaction BeginTransaction(IDbConnection connection);

        bool TableExists(IDbConnection connection, string tableName);

        /// <summary>
        /// Rows are a params array, so callers may pass any number of DbRow values within one
        /// transaction.
        /// </summary>
        void InsertRows(IDbTransaction transaction, DbTable table, params DbRow[] rows);

        string GetCreateChangeLogChangeTableScript(string changeLogKey);

        string GetCreateChangeLogContentTableScript(string changeLogKey);

        string GetCreateEntitySourceMapTableScript(string changeLogKey);

        string GetChangeLogChangeTableName(string changeLogKey);

        string GetChangeLogContentTableName(string changeLogKey);

        string GetEntitySourceMapTableName(string changeLogKey);

        string GetCreateDatabaseRegistryScript();

        string GetCreateSequenceDatabaseScript();

        string GetCreateDocumentDatabaseScript();
    }
}
