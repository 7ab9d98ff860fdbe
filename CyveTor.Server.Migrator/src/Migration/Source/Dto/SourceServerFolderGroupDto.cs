/*
 * Links a legacy server folder to a group, given by timeline type, display key and a byte group
 * type.
 */
namespace CyveTor.Server.Migrator.Migration.Source.Dto
{
    public class SourceServerFolderGroupDto
    {
        public int ServerFolderId { get; set; }

        public string TimelineType { get; set; }

        public string DisplayKey { get; set; }

        public byte GroupType { get; set; }
    }
}
