/*
 * Loads and saves app settings per scope as rows of the Registry table whose keys are
 * "AppSettings/" plus the scope. LoadAllAsync reads every such row and turns each key back into a
 * scope with ToScope. SaveAsync writes one scope in a serializable transaction: it creates the
 * row, or updates it only if its timestamp still matches the one just read.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.DatabaseRegistry;
using Oblatix.CyveTor.Shared.DocumentDb.Sql;

namespace Oblatix.CyveTor.Server.Settings
{
    /// <summary>
    /// Keeps each scope's settings as JSON in the database's Registry table, under
    /// "AppSettings/" and the scope ("AppSettings/Global", "AppSettings/User/12").
    /// </summary>
    public class RegistryAppSettingsStore : IAppSettingsStore
    {
        private const string KeyPrefix = "AppSettings/";
        private readonly MsSqlDatabase _database;
        private readonly DatabaseRegistryTable _registry;

        public RegistryAppSettingsStore(MsSqlDatabase database, DatabaseRegistryTable registry)
        {
            _database = database;
            _registry = registry;
        }

        public async Task<Dictionary<SettingsScope, DynamicSettings>> LoadAllAsync(CancellationToken cancellationToken)
        {
            using var connection = await _database.OpenConnectionAsync(cancellationToken);
            var rows = await _registry.GetByKeyStartAsync(connection, KeyPrefix, cancellationToken);
            // Example: key "AppSettings/User/12" loses the prefix to "User/12", which ToScope
            // splits into ("User", "12").
            return rows.ToDictionary(i => ToScope(i.RegistryKey.Substring(KeyPrefix.Length)), i => new DynamicSettings(i.Value));
        }

        /// <summary>
        /// Throws DBConcurrencyException when the stored value changed since it was read.
        /// </summary>
        public async Task SaveAsync(SettingsScope scope, DynamicSettings settings, CancellationToken cancellationToken)
        {
            var key = KeyPrefix + scope;
            // Serializable isolation keeps the row read below valid until commit, so the
            // create-or-update choice and the timestamp check rest on the same read.
            using var transaction = await _database.StartTransactionAsync(IsolationLevel.Serializable, cancellationToken);
            var row = await _registry.GetAsync(transaction, key, cancellationToken);
            if (row == null)
                await _registry.CreateAsync(transaction, key, settings.Content, cancellationToken);
            else if (await _registry.UpdateAsync(transaction, key, settings.Content, row.Timestamp, cancellationToken) != 1)
                throw new DBConcurrencyException($"Settings {key} changed while being saved");
            // Reached only after a create, or after an update that changed exactly one row; when
            // the exception is thrown, the transaction is disposed without this commit.
            transaction.Commit();
        }

        private static SettingsScope ToScope(string name)
        {
            var separator = name.IndexOf('/');
            // Splits at the first '/' only: "Global" gives ("Global", ""), and "User/12/x" gives
            // ("User", "12/x").
            return separator < 0 ? new SettingsScope(name, string.Empty) : new SettingsScope(name.Substring(0, separator), name.Substring(separator + 1));
        }
    }
}
