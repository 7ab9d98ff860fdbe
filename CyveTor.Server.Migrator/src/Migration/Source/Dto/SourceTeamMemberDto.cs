/*
 * A legacy team member: its member id and device name.
 */
namespace CyveTor.Server.Migrator.Migration.Source.Dto
{
    public class SourceTeamMemberDto
    {
        public int MemberId { get; set; }

        public string DeviceName { get; set; }
    }
}
