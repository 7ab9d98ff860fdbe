using System.Threading;
using System.Threading.Tasks;

namespace Oblatix.CyveTor.Shared.Databases
{
    public interface IDatabaseQueryable
    {
        Task<object> ExecuteScalarAsync(string sql, DbQueryParameter[] parameters, CancellationToken cancellationToken);

        Task<int> ExecuteNonQueryAsync(string sql, CancellationToken cancellationToken);

        Task<int> ExecuteNonQueryAsync(string sql, DbQueryParameter[] parameters, CancellationToken cancellationToken);

        /// <summary>
        /// Returns the rows as arrays of column values, with database nulls as null.
        /// </summary>
        Task<object[][]> QueryAsync(string sql, DbQueryParameter[] parameters, CancellationToken cancellationToken);
    }
}
