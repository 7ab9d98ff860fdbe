/*
 * Opens a connection to the source database as an IDbConnection.
 */
using System.Data;

namespace CyveTor.Server.Migrator.Migration.Source
{
    public interface ISourceDatabaseProvider
    {
        IDbConnection OpenConnection();
    }
}
