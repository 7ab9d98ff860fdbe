using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Shared.Databases;

namespace Oblatix.CyveTor.Shared.DatabaseInitialization.Sql
{
    /// <summary>
    /// Brings the database from the version before this one to Version.
    /// </summary>
    public interface ISqlDatabaseVersionUpdater
    {
        int Version { get; }

        Task UpdateAsync(IDatabaseQueryable queryable, CancellationToken cancellationToken);
    }
}
