/*
 * A target team: its name and its members as TargetTeamMemberDto entries.
 */
namespace CyveTor.Server.Migrator.Migration.Target.Dto
{
    public class TargetTeamDto
    {
        public string Name { get; set; }

        public TargetTeamMemberDto[] Members { get; set; }
    }
}
