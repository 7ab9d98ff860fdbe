// Stand-in for System.Data.SqlClient over SQLite: the connection opens the SQLite file
// "Initial Catalog" in the folder "Data Source", creating both when missing.
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;

namespace System.Data.SqlClient
{
    public class SqlConnection : IDisposable
    {
        private readonly string _folder;

        internal SqliteConnection Inner { get; }

        public string Database { get; }

        public SqlConnection(string connectionString)
        {
            var builder = new SqlConnectionStringBuilder(connectionString);
            _folder = builder.DataSource;
            Database = builder.InitialCatalog;
            Inner = new SqliteConnection(new SqliteConnectionStringBuilder
            {
                DataSource = Path.Combine(_folder, Database),
                Pooling = builder.Pooling
            }.ToString());
        }

        /// <summary>
        /// Creates the Data Source folder first; SqlClient treats Data Source as a server and
        /// creates no folders.
        /// </summary>
        public Task OpenAsync(CancellationToken cancellationToken)
        {
            Directory.CreateDirectory(_folder);
            return Inner.OpenAsync(cancellationToken);
        }

        public SqlTransaction BeginTransaction(IsolationLevel isolationLevel)
        {
            return new SqlTransaction(Inner.BeginTransaction(isolationLevel));
        }

        public static void ClearAllPools()
        {
            SqliteConnection.ClearAllPools();
        }

        public void Dispose()
        {
            Inner.Dispose();
        }
    }
}
