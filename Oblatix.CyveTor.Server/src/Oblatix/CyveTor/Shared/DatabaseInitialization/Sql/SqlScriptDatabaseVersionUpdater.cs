/*
 * A schema step that runs one fixed SQL script, on whatever update or connection it is given, to
 * reach its version.
 */
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Shared.Databases;

namespace Oblatix.CyveTor.Shared.DatabaseInitialization.Sql
{
    public class SqlScriptDatabaseVersionUpdater : ISqlDatabaseVersionUpdater
    {
        private readonly string _script;

        public int Version { get; }

        public SqlScriptDatabaseVersionUpdater(int version, string script)
        {
            Version = version;
            _script = script;
        }

        public Task UpdateAsync(IDatabaseQueryable queryable, CancellationToken cancellationToken)
        {
            // The whole script goes in one ExecuteNonQueryAsync call with no parameters; the row
            // count is dropped because the Task<int> is returned as a plain Task.
            return queryable.ExecuteNonQueryAsync(_script, cancellationToken);
        }
    }
}
