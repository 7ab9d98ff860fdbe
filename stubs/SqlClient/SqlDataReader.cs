// Stand-in for System.Data.SqlClient over SQLite: datetime columns come back as DateTime, as
// SQL Server gives them, although SQLite keeps them as text.
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;

namespace System.Data.SqlClient
{
    public class SqlDataReader : IDisposable
    {
        private readonly SqliteDataReader _inner;

        internal SqlDataReader(SqliteDataReader inner)
        {
            _inner = inner;
        }

        public int FieldCount => _inner.FieldCount;

        public Task<bool> ReadAsync(CancellationToken cancellationToken)
        {
            return _inner.ReadAsync(cancellationToken);
        }

        public object GetValue(int ordinal)
        {
            if (!_inner.IsDBNull(ordinal) && string.Equals(_inner.GetDataTypeName(ordinal), "datetime", StringComparison.OrdinalIgnoreCase))
            {
                return _inner.GetDateTime(ordinal);
            }

            return _inner.GetValue(ordinal);
        }

        public void Dispose()
        {
            _inner.Dispose();
        }
    }
}
