/*
 * Turns registry operations into calls on an IDatabaseQueryable, taking the SQL text from the
 * table provider and building the named parameters itself, so the same code works on a connection
 * or inside an open update. Rows come back as object arrays and are mapped by column position.
 * Every SELECT the provider supplies must therefore return key, value, timestamp and time, in that
 * order.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Shared.Databases;

namespace Oblatix.CyveTor.Shared.DatabaseRegistry
{
    /// <summary>
    /// Reads and writes registry values through the provider's SQL. Each write gives the row a new
    /// RandomSequence timestamp; update and delete act only when the timestamp passed in is still
    /// the stored one, and return the number of rows they changed.
    /// </summary>
    public class DatabaseRegistryTable
    {
        private readonly IDatabaseRegistryTableProvider _tableProvider;

        public DatabaseRegistryTable(IDatabaseRegistryTableProvider tableProvider)
        {
            _tableProvider = tableProvider;
        }

        public async Task<bool> TableExistsAsync(IDatabaseQueryable queryable, CancellationToken cancellationToken)
        {
            // Any non-null scalar counts as "exists", so the provider's SQL must yield null when
            // the table is absent.
            return await queryable.ExecuteScalarAsync(_tableProvider.TableExistsSql(), null, cancellationToken).ConfigureAwait(false) != null;
        }

        public async Task<DatabaseRegistryRow> CreateAsync(IDatabaseQueryable queryable, string registryKey, string value, CancellationToken cancellationToken)
        {
            // A new row starts a fresh RandomSequence; the returned row carries the timestamp that
            // a later UpdateAsync or DeleteAsync needs.
            var row = new DatabaseRegistryRow { RegistryKey = registryKey, Value = value, Timestamp = RandomSequence.CreateNew().Format(), UpdatedUtcTime = DateTime.UtcNow };
            await queryable.ExecuteNonQueryAsync(_tableProvider.CreateSql(), Parameters(row), cancellationToken).ConfigureAwait(false);
            return row;
        }

        public async Task<DatabaseRegistryRow> GetAsync(IDatabaseQueryable queryable, string registryKey, CancellationToken cancellationToken)
        {
            var rows = await queryable.QueryAsync(_tableProvider.GetByKeySql(), new[] { DbQueryParameter.Create("RegistryKey", registryKey) }, cancellationToken).ConfigureAwait(false);
            // SingleOrDefault gives null for a missing key and throws if the key matches more than
            // one row.
            return rows.Select(ToRow).SingleOrDefault();
        }

        public async Task<DatabaseRegistryRow[]> GetByKeyStartAsync(IDatabaseQueryable queryable, string registryKeyStart, CancellationToken cancellationToken)
        {
            // The start becomes a LIKE pattern by appending %: "Display." becomes "Display.%". Any
            // % or _ already in the start still act as wildcards.
            var rows = await queryable.QueryAsync(_tableProvider.GetByKeyStartSql(), new[] { DbQueryParameter.Create("RegistryKeyStart", registryKeyStart + "%") }, cancellationToken).ConfigureAwait(false);
            return rows.Select(ToRow).ToArray();
        }

        public Task<int> UpdateAsync(IDatabaseQueryable queryable, string registryKey, string value, string currentTimestamp, CancellationToken cancellationToken)
        {
            // The new timestamp is derived from the current one with Next instead of being drawn
            // fresh, so the stored values follow one sequence per row.
            var row = new DatabaseRegistryRow { RegistryKey = registryKey, Value = value, Timestamp = RandomSequence.Parse(currentTimestamp).Next().Format(), UpdatedUtcTime = DateTime.UtcNow };
            // Append puts @CurrentTimestamp after the four row parameters, giving UpdateSql all
            // five names: the new values plus the timestamp to match.
            var parameters = Parameters(row).Append(DbQueryParameter.Create("CurrentTimestamp", currentTimestamp)).ToArray();
            return queryable.ExecuteNonQueryAsync(_tableProvider.UpdateSql(), parameters, cancellationToken);
        }

        public Task<int> DeleteAsync(IDatabaseQueryable queryable, string registryKey, string currentTimestamp, CancellationToken cancellationToken)
        {
            // Only the key and the current timestamp are sent; no new timestamp is made, since the
            // row goes away.
            return queryable.ExecuteNonQueryAsync(_tableProvider.DeleteSql(),
                new[] { DbQueryParameter.Create("RegistryKey", registryKey), DbQueryParameter.Create("CurrentTimestamp", currentTimestamp) }, cancellationToken);
        }

        private static DbQueryParameter[] Parameters(DatabaseRegistryRow row)
        {
            // The names match the SQL parameters without the @ sign; the same four serve both
            // insert and update.
            return new[]
            {
                DbQueryParameter.Create("RegistryKey", row.RegistryKey),
                DbQueryParameter.Create("Value", row.Value),
                DbQueryParameter.Create("Timestamp", row.Timestamp),
                DbQueryParameter.Create("UpdatedUtcTime", row.UpdatedUtcTime)
            };
        }

        private static DatabaseRegistryRow ToRow(object[] values)
        {
            // Direct casts: a NULL string column arrives as null and casts fine, but a NULL time
            // would throw when unboxed to DateTime.
            return new DatabaseRegistryRow { RegistryKey = (string)values[0], Value = (string)values[1], Timestamp = (string)values[2], UpdatedUtcTime = (DateTime)values[3] };
        }
    }
}
