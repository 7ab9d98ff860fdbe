/*
 * Holds the legacy state of a group: its key and color.
 */
namespace CyveTor.Server.Migrator.Migration.Source.Dto.EntityStates
{
    public class GroupEntityState
    {
        public string Key { get; set; }

        public string Color { get; set; }
    }
}
