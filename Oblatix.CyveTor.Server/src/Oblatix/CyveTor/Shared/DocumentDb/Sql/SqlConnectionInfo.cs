/*
 * Wraps a SQL Server connection string; ToString returns it verbatim, so logging an instance
 * writes the whole string.
 */
namespace Oblatix.CyveTor.Shared.DocumentDb.Sql
{
    public class SqlConnectionInfo
    {
        public string ConnectionString { get; }

        public SqlConnectionInfo(string connectionString)
        {
            ConnectionString = connectionString;
        }

        public override string ToString()
        {
            return ConnectionString;
        }
    }
}
