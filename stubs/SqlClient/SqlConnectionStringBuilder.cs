// Stand-in for System.Data.SqlClient over SQLite: "Data Source" names the folder and
// "Initial Catalog" the database file in it.
using System.Data.Common;

namespace System.Data.SqlClient
{
    public class SqlConnectionStringBuilder : DbConnectionStringBuilder
    {
        public SqlConnectionStringBuilder(string connectionString)
        {
            ConnectionString = connectionString;
        }

        public string DataSource => TryGetValue("Data Source", out var value) ? (string)value : "";

        public string InitialCatalog => TryGetValue("Initial Catalog", out var value) ? (string)value : "";

        public bool Pooling
        {
            get => !TryGetValue("Pooling", out var value) || Convert.ToBoolean(value);
            set => this["Pooling"] = value;
        }
    }
}
