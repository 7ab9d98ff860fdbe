/*
 * Asks the provider to create the database and check it for errors. Then, inside one update, it
 * reads the stored version and last-use values from the registry, lets the provider decide whether
 * the schema is current, runs the needed upgraders in order and writes both values back. The
 * reads, upgrades and registry writes all share that update object. CommitUpdate is called only
 * after every step has succeeded, and the finally block disposes the update either way. Registry
 * writes check the timestamp read earlier, so if either value changed concurrently, initialization
 * stops with a concurrency error.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Shared.DatabaseInitialization.Sql;
using Oblatix.CyveTor.Shared.DatabaseRegistry;
using Oblatix.CyveTor.Shared.Databases;
using Oblatix.CyveTor.Shared.DatabaseVersioning;
using Oblatix.CyveTor.Shared.DocumentDb.Sql;
using Oblatix.CyveTor.Shared.Logging;

namespace Oblatix.CyveTor.Shared.DatabaseInitialization
{
    /// <summary>
    /// Opens the program's database at start and brings it to the version of the updaters, in one
    /// update. The database version and the version of the program that last used it are kept in
    /// the Registry table.
    /// </summary>
    public class DatabaseInitializer
    {
        private const string VersionKey = "DatabaseVersion";
        private const string LastUseKey = "DatabaseLastUse";

        private readonly ISqlDatabaseUpdaterProviderFactory _providerFactory;
        private readonly DatabaseRegistryTable _registry;
        private readonly SqlConnectionInfo _connectionInfo;
        private readonly ISqlDatabaseVersionUpdater[] _updaters;

        public DatabaseInitializer(ISqlDatabaseUpdaterProviderFactory providerFactory, DatabaseRegistryTable registry, SqlConnectionInfo connectionInfo,
            IEnumerable<ISqlDatabaseVersionUpdater> updaters)
        {
            _providerFactory = providerFactory;
            _registry = registry;
            _connectionInfo = connectionInfo;
            // The updaters are copied to an array once, so every call sees the same set in the
            // same order.
            _updaters = updaters.ToArray();
        }

        public async Task<DatabaseVersionCheckResult> InitializeAsync(CancellationToken cancellationToken)
        {
            var provider = _providerFactory.Create(_connectionInfo);
            // CreateDatabase runs on every start, before the error check.
            provider.CreateDatabase();
            var error = provider.CheckDatabaseForErrors();
            if (error != null)
            {
                throw new InvalidOperationException($"Database {provider.DatabaseName}: {error}");
            }

            var update = provider.StartUpdate();
            try
            {
                // When the Registry table does not exist yet, both rows stay null and no registry
                // query is sent.
                var registryExists = await _registry.TableExistsAsync(update, cancellationToken).ConfigureAwait(false);
                var versionRow = registryExists ? await _registry.GetAsync(update, VersionKey, cancellationToken).ConfigureAwait(false) : null;
                var lastUseRow = registryExists ? await _registry.GetAsync(update, LastUseKey, cancellationToken).ConfigureAwait(false) : null;
                // Stored values must be invariant-culture integers; a value that does not parse
                // throws here, before anything is written.
                var latestVersion = versionRow == null ? null : new DatabaseVersionRow { Version = int.Parse(versionRow.Value, CultureInfo.InvariantCulture), UpdatedUtcTime = versionRow.UpdatedUtcTime };
                var lastUse = lastUseRow == null ? null : new DatabaseLastUseRow { Version = int.Parse(lastUseRow.Value, CultureInfo.InvariantCulture), UsedUtcTime = lastUseRow.UpdatedUtcTime };

                // The result decides the rest: DatabaseIsNewer stops start-up, UpdateRequired runs
                // the upgraders, and any other result only records the last use.
                var result = provider.CheckDatabaseVersion(latestVersion, lastUse, _updaters);
                if (result == DatabaseVersionCheckResult.DatabaseIsNewer)
                {
                    throw new InvalidOperationException($"Database {provider.DatabaseName} belongs to a newer version of the program.");
                }

                // The program version is the highest updater version, or 0 with no updaters; for
                // updaters 1, 2 and 5 it is "5".
                var programVersion = SqlUpgradeHelper.GetProgramVersion(_updaters).ToString(CultureInfo.InvariantCulture);
                if (result == DatabaseVersionCheckResult.UpdateRequired)
                {
                    // The provider picks and orders the upgraders. All of them run in the same
                    // update, so a failure in one leaves the version row unwritten.
                    foreach (var upgrader in provider.GetUpgraders(latestVersion, lastUse, _updaters))
                    {
                        ApplicationLog.WriteInfo($"Updating database {provider.DatabaseName} to version {upgrader.Version}.");
                        await upgrader.UpdateAsync(update, cancellationToken).ConfigureAwait(false);
                    }
                    // The version row is written only after every upgrader has run.
                    await WriteAsync(update, VersionKey, versionRow, programVersion, cancellationToken).ConfigureAwait(false);
                }
                // Last use is recorded on every successful start, even when no update was needed,
                // so the version check can compare it on later starts.
                await WriteAsync(update, LastUseKey, lastUseRow, programVersion, cancellationToken).ConfigureAwait(false);

                // Because the commit happens only here, a throw anywhere above skips it.
                provider.CommitUpdate(update);
                ApplicationLog.WriteInfo($"Database {provider.DatabaseName} is at version {programVersion}.");
                return result;
            }
            finally
            {
                (update as IDisposable)?.Dispose();
            }
        }

        /// <summary>
        /// Creates the registry row when none was read; otherwise it updates the row, guarded by
        /// the timestamp read earlier. A zero row count means another writer changed or deleted the
        /// row, and the DBConcurrencyException aborts initialization before the commit.
        /// </summary>
        private async Task WriteAsync(IDatabaseQueryable queryable, string registryKey, DatabaseRegistryRow row, string value, CancellationToken cancellationToken)
        {
            if (row == null)
            {
                await _registry.CreateAsync(queryable, registryKey, value, cancellationToken).ConfigureAwait(false);
            }
            else if (await _registry.UpdateAsync(queryable, registryKey, value, row.Timestamp, cancellationToken).ConfigureAwait(false) == 0)
            {
                throw new DBConcurrencyException($"Registry value {registryKey} was changed since it was read.");
            }
        }
    }
}
