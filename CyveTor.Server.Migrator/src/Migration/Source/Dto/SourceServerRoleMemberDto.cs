/*
 * One member of a legacy server role, scoped to a resource given by a type number and a string id.
 */
namespace CyveTor.Server.Migrator.Migration.Source.Dto
{
    public class SourceServerRoleMemberDto
    {
        public int ServerRoleId { get; set; }

        public int ResourceType { get; set; }

        public string ResourceId { get; set; }

        public int MemberId { get; set; }
    }
}
