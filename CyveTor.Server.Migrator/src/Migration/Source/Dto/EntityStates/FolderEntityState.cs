/*
 * Holds the legacy state of a folder: its name, key and color.
 */
namespace CyveTor.Server.Migrator.Migration.Source.Dto.EntityStates
{
    public class FolderEntityState
    {
        public string Name { get; set; }

        public string Key { get; set; }

        public string Color { get; set; }
    }
}
