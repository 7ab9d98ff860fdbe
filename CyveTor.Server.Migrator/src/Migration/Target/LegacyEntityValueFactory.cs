/*
 * Turns each legacy entity state into EntityValues with fixed camel-cased keys; each public method
 * picks the fields of one state kind, and the private Create builds the dictionary.
 */
using CyveTor.Server.Migrator.Migration.Source.Dto.EntityStates;

namespace CyveTor.Server.Migrator.Migration.Target
{
    /// <summary>
    /// Null when the change carries no state; values that are null are left out.
    /// </summary>
    public static class LegacyEntityValueFactory
    {
        public static EntityValues CreateFolder(FolderEntityState state)
            => state == null ? null : Create(("name", state.Name), ("key", state.Key), ("color", state.Color));

        public static EntityValues CreateGroup(GroupEntityState state)
            => state == null ? null : Create(("key", state.Key), ("color", state.Color));

        public static EntityValues CreateGroupList(GroupListEntityState state)
            => state == null ? null : Create(("groupIds", state.GroupIds), ("color", state.Color));

        /// <summary>
        /// StartTime and EndTime are value types, so they are always present; only a null
        /// GroupListId drops out.
        /// </summary>
        public static EntityValues CreateActivity(ActivityEntityState state)
            => state == null ? null : Create(("startTime", state.StartTime), ("endTime", state.EndTime), ("groupListId", state.GroupListId));

        private static EntityValues Create(params (string Name, object Value)[] values)
        {
            var result = new EntityValues();
            foreach (var (name, value) in values)
            {
                // Skipping nulls leaves an absent field out of the JSON; a state whose fields are
                // all null gives an empty EntityValues, not null.
                if (value != null)
                    result[name] = value;
            }
            return result;
        }
    }
}
