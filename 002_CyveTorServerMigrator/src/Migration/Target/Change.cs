using Oblatix.CyveTor.Shared;

namespace CyveTor.Server.Migrator.Migration.Target
{
    public class Change
    {
        public RandomSequence ChangeId { get; }

        public ChangeType ChangeType { get; }

        public string EntityType { get; }

        public int EntityId { get; }

        public EntityValues Values { get; }

        private Change(RandomSequence changeId, ChangeType changeType, string entityType, int entityId, EntityValues values)
        {
            ChangeId = changeId;
            ChangeType = changeType;
            EntityType = entityType;
            EntityId = entityId;
            Values = values;
        }

        public static Change CreateNew(RandomSequence changeId, string entityType, int entityId, EntityValues values)
            => new Change(changeId, ChangeType.Create, entityType, entityId, values);

        public Change CreateUpdate(RandomSequence changeId, EntityValues values)
            => new Change(changeId, ChangeType.Update, EntityType, EntityId, values);

        /// <summary>
        /// A deletion carries no values.
        /// </summary>
        public Change CreateDelete(RandomSequence changeId)
            => new Change(changeId, ChangeType.Delete, EntityType, EntityId, new EntityValues());
    }
}
