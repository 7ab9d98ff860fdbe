/*
 * Adapts a SQL Server database to the database-update workflow. It checks the target database,
 * turns on snapshot isolation when that is off, and runs updates inside serializable transactions.
 * All work goes through the one MsSqlDatabase fetched from the shared provider in the constructor.
 * Async database calls are waited on synchronously, so each method blocks its caller. The database
 * is never created here and must already exist, and the backup used during updates is this same
 * instance, so nothing is copied or switched. Version checks and upgrader selection are handed
 * straight to SqlUpgradeHelper.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.DatabaseInitialization;
using Oblatix.CyveTor.Shared.DatabaseInitialization.Sql;
using Oblatix.CyveTor.Shared.Databases;
using Oblatix.CyveTor.Shared.DatabaseVersioning;
using Oblatix.CyveTor.Shared.DocumentDb.Sql;
using Oblatix.CyveTor.Shared.Logging;

namespace Shared.Storage.MsSql.DatabaseInitialization
{
    public class MsSqlDatabaseUpdateProvider : IDatabaseUpdaterProvider
    {
        private readonly MsSqlDatabaseProvider _databaseProvider;
        private readonly SqlConnectionInfo _connectionInfo;
        private readonly MsSqlDatabase _database;

        public string DatabaseKey { get; }
        public string DatabaseName { get; }

        public MsSqlDatabaseUpdateProvider(MsSqlDatabaseProvider databaseProvider, SqlConnectionInfo connectionInfo)
        {
            _databaseProvider = databaseProvider;
            _connectionInfo = connectionInfo;
            // Fetched once and reused by every connection and transaction this provider opens.
            _database = databaseProvider.GetNonConnectionPooledDatabase(connectionInfo);
            // The key is the 'mssql:' prefix followed by the string form of connectionInfo.
            DatabaseKey = $"mssql:{connectionInfo}";
            DatabaseName = CreateDatabaseName(connectionInfo);
        }

        public IDatabaseConnection OpenConnection()
        {
            // Blocks until the connection is open; a failure surfaces from Result wrapped in an
            // AggregateException.
            return _database
                .OpenConnectionAsync(CancellationToken.None)
                .Result;
        }

        public Task CloseConnectionPoolAsync(CancellationToken cancellationToken)
        {
            return _databaseProvider.CloseConnectionPoolAsync(cancellationToken);
        }

        public IDatabaseQueryable StartUpdate()
        {
            // Serializable isolation makes the update behave as if it ran alone; the caller must
            // pass the returned object to CommitUpdate.
            return _database
                .StartTransactionAsync(IsolationLevel.Serializable, CancellationToken.None)
                .Result;
        }

        /// <summary>
        /// Casts back to MsSqlDatabaseTransaction, so only a queryable from StartUpdate is accepted
        /// and anything else throws InvalidCastException.
        /// </summary>
        public void CommitUpdate(IDatabaseQueryable queryable)
        {
            ((MsSqlDatabaseTransaction)queryable).Commit();
        }

        /// <summary>
        /// Returns true or throws: the connection must open, and the snapshot check runs against
        /// the connection string's Initial Catalog as a side effect.
        /// </summary>
        public bool DatabaseExists()
        {
            using (var connection = OpenConnection())
            {
                EnsureSnapshotIsolationAllowed(connection, new SqlConnectionStringBuilder(_connectionInfo.ConnectionString).InitialCatalog);
            }

            return true;
        }

        /// <summary>
        /// No checks are run; the result is always null.
        /// </summary>
        public string CheckDatabaseForErrors()
        {
            return null;
        }

        public void CreateDatabase()
        {
            // Creation is left to an administrator; this call only runs the existence check, which
            // throws when the database cannot be opened.
            if (!DatabaseExists())
            {
                throw new InvalidOperationException("Database needs to be created manually.");
            }
        }

        /// <summary>
        /// No copy is made; the returned backup is this provider itself.
        /// </summary>
        public virtual IDatabaseUpdaterProvider CreateTemporaryDatabaseBackup()
        {
            return this;
        }

        public virtual void SwitchDatabaseWithTemporaryBackup(IDatabaseUpdaterProvider backup)
        {
            //temporary backup is just a simple reference to the same database, and does not need to be switched
        }

        public DatabaseVersionCheckResult CheckDatabaseVersion(DatabaseVersionRow latestVersionRow, DatabaseLastUseRow lastUseRow, ISqlDatabaseVersionUpdater[] updaters)
        {
            return SqlUpgradeHelper.CheckDatabaseVersion(latestVersionRow, lastUseRow, updaters);
        }
        public ISqlDatabaseVersionUpdater[] GetUpgraders(DatabaseVersionRow latestVersionRow, DatabaseLastUseRow lastUseRow, ISqlDatabaseVersionUpdater[] updaters)
        {
            return SqlUpgradeHelper.GetUpgraders(latestVersionRow, lastUseRow, updaters);
        }

        private void EnsureSnapshotIsolationAllowed(IDatabaseConnection connection, string databaseName)
        {
            // The name is bound as a parameter here; in sys.databases a snapshot_isolation_state
            // of 0 means OFF.
            var snapshotIsolationStateQuery = "select snapshot_isolation_state FROM sys.databases WHERE name = @DatabaseName";
            var snapshotIsolationState = connection.ExecuteScalarAsync(snapshotIsolationStateQuery,
                    new[] { DbQueryParameter.Create("DatabaseName", databaseName) }, CancellationToken.None)
                .Result
                .AsInt32();

            // Only state 0 triggers the change; ON and the transition states are left alone.
            if (snapshotIsolationState == 0)
            {
                // ALTER DATABASE cannot take the name as a parameter, so it is bracket-quoted with
                // each ']' doubled, e.g. a]b becomes [a]]b].
                connection
                    .ExecuteNonQueryAsync($"alter database [{databaseName.Replace("]", "]]")}] set allow_snapshot_isolation on", CancellationToken.None)
                    .Wait();

                ApplicationLog.WriteInfo("Snapshot isolation enabled.");
            }
        }

        /// <summary>
        /// Builds a display name, e.g. "Data Source=srv;Initial Catalog=App" gives "srv, App".
        /// </summary>
        private string CreateDatabaseName(SqlConnectionInfo connectionInfo)
        {
            try
            {
                var builder = new SqlConnectionStringBuilder(connectionInfo.ConnectionString);
                return builder.DataSource + ", " + builder.InitialCatalog;
            }
            catch
            {
                // Any parse failure gives this placeholder, so building the name never throws.
                return "(invalid connection string)";
            }
        }
    }
}
