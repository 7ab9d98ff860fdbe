// Stand-in for System.Data.SqlClient over SQLite. Translates only the T-SQL that the program uses
// and SQLite lacks: sys.databases with its snapshot_isolation_state (kept in a table of that name
// in the file), "alter database [..] set allow_snapshot_isolation on", INFORMATION_SCHEMA.TABLES
// and (max) sizes.
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;

namespace System.Data.SqlClient
{
    public class SqlCommand : IDisposable
    {
        private static readonly Regex AllowSnapshotIsolation = new Regex(
            @"^\s*alter\s+database\s+\[((?:[^\]]|\]\])*)\]\s+set\s+allow_snapshot_isolation\s+on\s*$", RegexOptions.IgnoreCase);

        private static readonly Regex SysDatabases = new Regex(@"\bsys\.databases\b", RegexOptions.IgnoreCase);

        private static readonly Regex InformationSchemaTables = new Regex(@"\bINFORMATION_SCHEMA\.TABLES\b", RegexOptions.IgnoreCase);

        private static readonly Regex MaxSize = new Regex(@"\(\s*max\s*\)", RegexOptions.IgnoreCase);

        private readonly SqliteCommand _command;

        public SqlParameterCollection Parameters { get; }

        /// <summary>
        /// Unlike SqlClient's constructor, which only stores its arguments, this one rewrites the
        /// T-SQL and, when the text names sys.databases, runs SQL at once, so the connection must
        /// already be open.
        /// </summary>
        public SqlCommand(string cmdText, SqlConnection connection, SqlTransaction transaction)
        {
            _command = connection.Inner.CreateCommand();
            _command.Transaction = transaction?.Inner;
            Parameters = new SqlParameterCollection(_command.Parameters);

            var snapshotIsolation = AllowSnapshotIsolation.Match(cmdText);
            if (snapshotIsolation.Success)
            {
                cmdText = "update sys.databases set snapshot_isolation_state = 1 where name = @_DatabaseName";
                _command.Parameters.AddWithValue("@_DatabaseName", snapshotIsolation.Groups[1].Value.Replace("]]", "]"));
            }

            if (SysDatabases.IsMatch(cmdText))
            {
                EnsureSysDatabases(connection, transaction);
                cmdText = SysDatabases.Replace(cmdText, "\"sys.databases\"");
            }

            cmdText = InformationSchemaTables.Replace(cmdText,
                "(select name as table_name, type as table_type from sqlite_master where type in ('table', 'view') and name <> 'sys.databases')");
            // Drops (max), so nvarchar(max) becomes nvarchar, a type name SQLite accepts; SQL
            // Server would keep the size.
            _command.CommandText = MaxSize.Replace(cmdText, "");
        }

        public Task<object> ExecuteScalarAsync(CancellationToken cancellationToken)
        {
            return _command.ExecuteScalarAsync(cancellationToken);
        }

        public Task<int> ExecuteNonQueryAsync(CancellationToken cancellationToken)
        {
            return _command.ExecuteNonQueryAsync(cancellationToken);
        }

        public async Task<SqlDataReader> ExecuteReaderAsync(CancellationToken cancellationToken)
        {
            return new SqlDataReader(await _command.ExecuteReaderAsync(cancellationToken).ConfigureAwait(false));
        }

        public void Dispose()
        {
            _command.Dispose();
        }

        /// <summary>
        /// The database's own row starts with snapshot isolation off (0), as a new SQL Server
        /// database does.
        /// </summary>
        private static void EnsureSysDatabases(SqlConnection connection, SqlTransaction transaction)
        {
            using (var command = connection.Inner.CreateCommand())
            {
                command.Transaction = transaction?.Inner;
                command.CommandText =
                    "create table if not exists \"sys.databases\"(name text primary key, snapshot_isolation_state integer not null);" +
                    "insert or ignore into \"sys.databases\"(name, snapshot_isolation_state) values(@name, 0)";
                command.Parameters.AddWithValue("@name", connection.Database);
                command.ExecuteNonQuery();
            }
        }
    }
}
