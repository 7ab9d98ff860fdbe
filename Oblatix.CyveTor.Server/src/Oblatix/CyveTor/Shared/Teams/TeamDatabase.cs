using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Shared.DocumentDb;

namespace Oblatix.CyveTor.Shared.Teams
{
    /// <summary>
    /// Teams as "Team" documents numbered by the database; a save with a stale timestamp throws
    /// DBConcurrencyException.
    /// </summary>
    public class TeamDatabase
    {
        private readonly DocumentDatabase _documentDatabase;

        public TeamDatabase(DocumentDatabase documentDatabase)
        {
            _documentDatabase = documentDatabase;
            // Id and timestamp are not serialized; they come back from the document metadata.
            _documentDatabase.Configure(DocumentConfiguration
                .Create<Team>()
                .SetDocumentType("Team")
                .SetId(a => a.TeamId, false)
                .SetComputedTimestamp(a => a.Timestamp, a => RandomSequence.Parse(a).Next().Format())
                .DoNotSerialize(a => a.TeamId)
                .DoNotSerialize(a => a.Timestamp)
                .SetUpdateDocumentMetadata((a, m) =>
                {
                    a.Timestamp = m.Timestamp;
                    return a;
                }));
        }

        public Task<Team[]> GetAllAsync(CancellationToken cancellationToken)
        {
            return _documentDatabase.GetAsync<Team>(DocumentQuery.All, cancellationToken);
        }

        public async Task<Team> GetAsync(int teamId, CancellationToken cancellationToken)
        {
            // Ids are queried as strings. The result is null when no team has the id.
            var teams = await _documentDatabase.GetAsync<Team>(DocumentQuery.All.WithIds(teamId.ToString()), cancellationToken).ConfigureAwait(false);
            return teams.FirstOrDefault();
        }

        public Task<Team> SaveAsync(Team team, CancellationToken cancellationToken)
        {
            // Copies from SetMembers keep the timestamp, so they are updated, never created twice.
            return team.Timestamp == null ? _documentDatabase.CreateAsync(team, cancellationToken) : _documentDatabase.UpdateAsync(team, cancellationToken);
        }
    }
}
