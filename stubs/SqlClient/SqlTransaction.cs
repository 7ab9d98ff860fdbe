// Stand-in for System.Data.SqlClient over SQLite: wraps a SQLite transaction.
using Microsoft.Data.Sqlite;

namespace System.Data.SqlClient
{
    public class SqlTransaction : IDisposable
    {
        internal SqliteTransaction Inner { get; }

        internal SqlTransaction(SqliteTransaction inner)
        {
            Inner = inner;
        }

        public void Commit()
        {
            Inner.Commit();
        }

        public void Dispose()
        {
            Inner.Dispose();
        }
    }
}
