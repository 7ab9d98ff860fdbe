// Stand-in for System.Data.SqlClient over SQLite: adds the values to the SQLite command.
using Microsoft.Data.Sqlite;

namespace System.Data.SqlClient
{
    public class SqlParameterCollection
    {
        private readonly SqliteParameterCollection _inner;

        internal SqlParameterCollection(SqliteParameterCollection inner)
        {
            _inner = inner;
        }

        public SqlParameter AddWithValue(string parameterName, object value)
        {
            _inner.AddWithValue(parameterName, value);
            return new SqlParameter(parameterName, value);
        }
    }
}
