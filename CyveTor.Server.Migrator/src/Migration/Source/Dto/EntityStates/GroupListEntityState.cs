/*
 * Holds the legacy state of a group list: its member group ids and color.
 */
namespace CyveTor.Server.Migrator.Migration.Source.Dto.EntityStates
{
    public class GroupListEntityState
    {
        public int[] GroupIds { get; set; }

        public string Color { get; set; }
    }
}
