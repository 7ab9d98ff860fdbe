using System.Linq;

namespace Oblatix.CyveTor.Shared.Teams
{
    /// <summary>
    /// A named group of members; a null Timestamp means the team has not been stored yet. The
    /// Set/Remove methods return changed copies that keep the id and timestamp.
    /// </summary>
    public class Team
    {
        public int TeamId { get; set; }

        public string Name { get; set; }

        public TeamMember[] Members { get; set; } = new TeamMember[0];

        public string Timestamp { get; set; }

        public static Team CreateNew(string name, TeamMember[] members)
        {
            return new Team { Name = name, Members = members };
        }

        public Team SetMembers(TeamMember[] members)
        {
            return new Team { TeamId = TeamId, Name = Name, Members = members, Timestamp = Timestamp };
        }

        public Team RemoveMember(int userId)
        {
            return SetMembers(Members.Where(a => a.UserId != userId).ToArray());
        }
    }
}
