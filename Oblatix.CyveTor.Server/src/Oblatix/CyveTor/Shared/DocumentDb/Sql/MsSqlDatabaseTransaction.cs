using System.Data.SqlClient;

namespace Oblatix.CyveTor.Shared.DocumentDb.Sql
{
    /// <summary>
    /// Disposing without Commit rolls the work back.
    /// </summary>
    public class MsSqlDatabaseTransaction : MsSqlDatabaseConnection
    {
        public MsSqlDatabaseTransaction(SqlConnection connection, SqlTransaction transaction) : base(connection, transaction)
        {
        }

        public void Commit()
        {
            _transaction.Commit();
        }
    }
}
