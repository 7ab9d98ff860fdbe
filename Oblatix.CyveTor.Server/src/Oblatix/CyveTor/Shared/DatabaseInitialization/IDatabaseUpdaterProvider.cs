/*
 * Abstracts one kind of database for start-up. It covers connecting, creating and error-checking
 * the database, running a schema update as one unit of work from StartUpdate to CommitUpdate,
 * making and swapping in a temporary backup, and the version decisions. DatabaseInitializer calls
 * CreateDatabase, CheckDatabaseForErrors, StartUpdate, CheckDatabaseVersion, GetUpgraders and
 * CommitUpdate, in that order.
 */
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Shared.DatabaseInitialization.Sql;
using Oblatix.CyveTor.Shared.Databases;
using Oblatix.CyveTor.Shared.DatabaseVersioning;

namespace Oblatix.CyveTor.Shared.DatabaseInitialization
{
    public interface IDatabaseUpdaterProvider
    {
        string DatabaseKey { get; }

        string DatabaseName { get; }

        IDatabaseConnection OpenConnection();

        Task CloseConnectionPoolAsync(CancellationToken cancellationToken);

        IDatabaseQueryable StartUpdate();

        void CommitUpdate(IDatabaseQueryable queryable);

        bool DatabaseExists();

        /// <summary>
        /// Null when the database has no errors.
        /// </summary>
        string CheckDatabaseForErrors();

        void CreateDatabase();

        IDatabaseUpdaterProvider CreateTemporaryDatabaseBackup();

        void SwitchDatabaseWithTemporaryBackup(IDatabaseUpdaterProvider backup);

        DatabaseVersionCheckResult CheckDatabaseVersion(DatabaseVersionRow latestVersionRow, DatabaseLastUseRow lastUseRow, ISqlDatabaseVersionUpdater[] updaters);

        ISqlDatabaseVersionUpdater[] GetUpgraders(DatabaseVersionRow latestVersionRow, DatabaseLastUseRow lastUseRow, ISqlDatabaseVersionUpdater[] updaters);
    }
}
