/*
 * A target team member: its member id and device name.
 */
namespace CyveTor.Server.Migrator.Migration.Target.Dto
{
    public class TargetTeamMemberDto
    {
        public int MemberId { get; set; }

        public string DeviceName { get; set; }
    }
}
