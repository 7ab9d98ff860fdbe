using CyveTor.Server.Migrator.Migration.Target;

namespace Oblatix.CyveTor.Shared.Timelines.ChangeLogs
{
    /// <summary>
    /// One change of an entity in a timeline's change log. The id is null until the change log
    /// gives it one.
    /// </summary>
    public class Change
    {
        public RandomSequence ChangeId { get; }

        public ChangeType ChangeType { get; }

        public string EntityType { get; }

        public int EntityId { get; }

        public EntityValues Values { get; }

        public Change(RandomSequence changeId, ChangeType changeType, string entityType, int entityId, EntityValues values)
        {
            ChangeId = changeId;
            ChangeType = changeType;
            EntityType = entityType;
            EntityId = entityId;
            Values = values;
        }

        public Change WithChangeId(RandomSequence changeId) => new Change(changeId, ChangeType, EntityType, EntityId, Values);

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
