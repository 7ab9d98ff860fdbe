/*
 * One legacy change record: its id, change kind, entity kind and entity id, with one state object
 * per entity kind beside them. MigrationExample turns such a record into a target change with
 * CreateChange, and a timeline's TimelineState gives its name and type names.
 */
using CyveTor.Server.Migrator.Migration.Source.Dto.EntityStates;

namespace CyveTor.Server.Migrator.Migration.Source.Dto
{
    public class SourceChangeDto
    {
        public long ChangeId { get; set; }

        public LegacyChangeType ChangeType { get; set; }

        public LegacyEntityType EntityType { get; set; }

        public int EntityId { get; set; }

        /// <summary>
        /// Only the state of the change's entity type is set.
        /// </summary>
        public TimelineEntityState TimelineState { get; set; }

        public FolderEntityState FolderState { get; set; }

        public GroupEntityState GroupState { get; set; }

        public GroupListEntityState GroupListState { get; set; }

        public ActivityEntityState ActivityState { get; set; }
    }
}
