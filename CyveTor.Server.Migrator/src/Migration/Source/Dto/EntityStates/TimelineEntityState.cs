/*
 * Holds a legacy timeline's display name, type name and generic type name.
 */
namespace CyveTor.Server.Migrator.Migration.Source.Dto.EntityStates
{
    public class TimelineEntityState
    {
        public string DisplayName { get; set; }

        public string TypeName { get; set; }

        public string GenericTypeName { get; set; }
    }
}
