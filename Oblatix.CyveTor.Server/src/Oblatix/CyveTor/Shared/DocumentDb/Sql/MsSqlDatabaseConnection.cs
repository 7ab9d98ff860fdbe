/*
 * Runs SQL text against one open SqlConnection, optionally inside a SqlTransaction, through
 * scalar, non-query and row-reading calls. Each call builds a fresh SqlCommand through
 * CreateCommand, which binds the connection, the transaction and the named parameters, and the
 * command is disposed when the call ends. QueryAsync reads every row into memory as object arrays,
 * with database nulls turned into null. The instance owns the connection and the transaction and
 * disposes them together.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Shared.Databases;

namespace Oblatix.CyveTor.Shared.DocumentDb.Sql
{
    /// <summary>
    /// An open connection; with a transaction, every command runs in it.
    /// </summary>
    public class MsSqlDatabaseConnection : IDatabaseConnection
    {
        private readonly SqlConnection _connection;
        /// <summary>
        /// Protected so MsSqlDatabaseTransaction can commit it; null for a plain connection.
        /// </summary>
        protected readonly SqlTransaction _transaction;

        public MsSqlDatabaseConnection(SqlConnection connection, SqlTransaction transaction)
        {
            _connection = connection;
            _transaction = transaction;
        }

        public async Task<object> ExecuteScalarAsync(string sql, DbQueryParameter[] parameters, CancellationToken cancellationToken)
        {
            using (var command = CreateCommand(sql, parameters))
            {
                // Returns the first column of the first row, or null when there are no rows. A
                // database NULL comes back as DBNull.Value, since this path does not convert it.
                return await command.ExecuteScalarAsync(cancellationToken).ConfigureAwait(false);
            }
        }

        public Task<int> ExecuteNonQueryAsync(string sql, CancellationToken cancellationToken)
        {
            // Null parameters are allowed, because CreateCommand treats them as none.
            return ExecuteNonQueryAsync(sql, null, cancellationToken);
        }

        public async Task<int> ExecuteNonQueryAsync(string sql, DbQueryParameter[] parameters, CancellationToken cancellationToken)
        {
            using (var command = CreateCommand(sql, parameters))
            {
                // Returns the affected row count as SQL Server reports it, which is -1 under SET
                // NOCOUNT ON.
                return await command.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
            }
        }

        public async Task<object[][]> QueryAsync(string sql, DbQueryParameter[] parameters, CancellationToken cancellationToken)
        {
            var rows = new List<object[]>();
            using (var command = CreateCommand(sql, parameters))
            using (var reader = await command.ExecuteReaderAsync(cancellationToken).ConfigureAwait(false))
            {
                // Only the first result set is read; any later sets from a batch are not read.
                while (await reader.ReadAsync(cancellationToken).ConfigureAwait(false))
                {
                    var row = new object[reader.FieldCount];
                    for (var i = 0; i < row.Length; i++)
                    {
                        var value = reader.GetValue(i);
                        // Example: a row holding 5 and NULL comes back as [5, null].
                        row[i] = value == DBNull.Value ? null : value;
                    }
                    rows.Add(row);
                }
            }
            return rows.ToArray();
        }

        public void Dispose()
        {
            // The transaction is disposed first, so an uncommitted one is rolled back while its
            // connection is still open.
            _transaction?.Dispose();
            _connection.Dispose();
        }

        private SqlCommand CreateCommand(string sql, DbQueryParameter[] parameters)
        {
            var command = new SqlCommand(sql, _connection, _transaction);
            // A null array counts as no parameters.
            foreach (var parameter in parameters ?? new DbQueryParameter[0])
            {
                // The @ prefix is added here to match the "@" + name text DocumentQuery writes. A
                // null value is sent as DBNull.Value because AddWithValue does not send a plain
                // null as SQL NULL.
                command.Parameters.AddWithValue("@" + parameter.Name, parameter.Value ?? DBNull.Value);
            }
            return command;
        }
    }
}
