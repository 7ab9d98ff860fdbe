/*
 * One change in the target format: a string id, the change kind, the entity kind as text, the
 * entity id and its values.
 */
namespace CyveTor.Server.Migrator.Migration.Target.Dto
{
    public class TargetChangeDto
    {
        public string ChangeId { get; set; }

        public ChangeType ChangeType { get; set; }

        public string EntityType { get; set; }

        public int EntityId { get; set; }

        public EntityValues Values { get; set; }
    }
}
