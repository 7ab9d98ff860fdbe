/*
 * A legacy server folder's numeric id and display name.
 */
namespace CyveTor.Server.Migrator.Migration.Source.Dto
{
    public class SourceServerFolderDto
    {
        public int ServerFolderId { get; set; }

        public string Name { get; set; }
    }
}
