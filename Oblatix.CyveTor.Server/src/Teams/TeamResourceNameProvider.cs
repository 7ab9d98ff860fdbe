/*
 * Maps team resource ids to team display names, registered as the name provider for
 * ResourceType.Team.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.Teams;

namespace Oblatix.CyveTor.Server.Teams
{
    [ServiceProvider(ResourceType.Team)]
    public class TeamResourceNameProvider : IResourceNameProvider
    {
        private readonly TeamDatabase _teamDatabase;

        public TeamResourceNameProvider(TeamDatabase teamDatabase)
        {
            _teamDatabase = teamDatabase;
        }

        /// <summary>
        /// Loads all teams once, then looks up each id. Ids that are not integers or match no team
        /// map to "(unknown team)". For example, "12" gives team 12's name and "abc" gives the
        /// placeholder.
        /// </summary>
        public async Task<Dictionary<string, string>> GetResourceNamesAsync(IEnumerable<string> resourceIds, CancellationToken cancellationToken)
        {
            var teams = (await _teamDatabase.GetAllAsync(cancellationToken).ConfigureAwait(false)).ToDictionary(a => a.TeamId);
            return resourceIds.Select(a => new { ResourceId = a, TeamId = ConvertToTeamId(a) }).Select(a => new { a.ResourceId, Team = a.TeamId != null ? teams.GetValueOrDefault(a.TeamId.Value) : null }).ToDictionary(a => a.ResourceId, a => a.Team == null ? "(unknown team)" : a.Team.Name);
        }

        private int? ConvertToTeamId(string resourceId)
        {
            // Parsing uses int.TryParse's default settings, so whitespace-padded or signed
            // integers parse, while decimals and overflowing values give null.
            return int.TryParse(resourceId, out var teamId) ? teamId : (int?)null;
        }
    }
}
