/*
 * Describes a content table holding a byte array per integer ContentId, and turns legacy source
 * change records into Change objects. The public CreateChange switches on the legacy entity type
 * and builds entity values through LegacyEntityValueFactory; timeline entries are tagged
 * "activity". It then hands those values to the private overload. That overload picks new, update
 * or delete from the legacy change type and looks up the caller's dictionary of the last Change
 * per entity id. The dictionary is only read here, so the caller must keep it current. A null
 * result means the source change produces nothing.
 */
using Oblatix.CyveTor.Shared;
using CyveTor.Server.Migrator.Infrastructure;
using CyveTor.Server.Migrator.Infrastructure.Database;
using CyveTor.Server.Migrator.Migration.Source.Dto;
using System;
using System.Collections.Generic;
using Oblatix.CyveTor.Shared.Timelines.ChangeLogs;

namespace CyveTor.Server.Migrator.Migration.Target.Tables
{
    public static class ChangeLogContentTable
    {
        public static DbTable Table(string tableName) => DbTable.Create(tableName, ContentTableColumns);

        private static readonly DbColumn[] ContentTableColumns =
        {
            DbColumn.Create<int>("ContentId"),
            DbColumn.Create<byte[]>("Content"),
        };

        public static Change CreateChange(
            this SourceChangeDto sourceChange, Dictionary<int, Change> lastChangeByEntityId, RandomSequence changeId)
        {
            switch (sourceChange.EntityType)
            {
                case LegacyEntityType.Folder:
                    return CreateChange(sourceChange, lastChangeByEntityId, "folder", 
                        LegacyEntityValueFactory.CreateFolder(sourceChange.FolderState), changeId);
                case LegacyEntityType.Group:
                    return CreateChange(sourceChange, lastChangeByEntityId, "group", 
                        LegacyEntityValueFactory.CreateGroup(sourceChange.GroupState), changeId);
                case LegacyEntityType.GroupList:
                    return CreateChange(sourceChange, lastChangeByEntityId, "groupList",
                        LegacyEntityValueFactory.CreateGroupList(sourceChange.GroupListState), changeId);
                case LegacyEntityType.TimelineEntry:
                    return CreateChange(sourceChange, lastChangeByEntityId, "activity",
                        LegacyEntityValueFactory.CreateActivity(sourceChange.ActivityState), changeId);
                // Timeline changes never produce a Change; callers receive null for them.
                case LegacyEntityType.Timeline:
                    return null;
                default:
                    throw new InvalidOperationException($"Invalid entity type: {sourceChange.EntityType}");
            }
        }

        private static Change CreateChange(this SourceChangeDto sourceChange, Dictionary<int, Change> lastChangeByEntityId, 
            string entityType, EntityValues newValues, RandomSequence changeId)
        {
            // A factory that yields null values drops the change instead of failing.
            if (newValues == null)
                return null;

            try
            {
                switch (sourceChange.ChangeType)
                {
                    case LegacyChangeType.New:
                        return Change.CreateNew(changeId, entityType, sourceChange.EntityId, newValues);
                    // A modification of an entity missing from the dictionary, say entity 7 never
                    // seen before, is recorded as a new entity rather than an update.
                    case LegacyChangeType.Modified:
                        return lastChangeByEntityId.TryGetValue(sourceChange.EntityId, out Change lastChange) 
                            ? lastChange.CreateUpdate(changeId, newValues) 
                            : Change.CreateNew(changeId, entityType, sourceChange.EntityId, newValues);
                    // Removing an entity with no earlier Change yields null, so no delete is
                    // produced.
                    case LegacyChangeType.Removed:
                        return lastChangeByEntityId.TryGetValue(sourceChange.EntityId, out Change lastChangeToDelete)
                            ? lastChangeToDelete.CreateDelete(changeId)
                            : null;
                    default:
                        throw new InvalidOperationException($"Invalid change type: {sourceChange.ChangeType}");
                }
            }
            catch (Exception ex)
            {
                // Any failure is rethrown with the change id, both types and every entity state as
                // JSON, keeping the original as the inner exception. This includes an unknown
                // change type thrown above.
                throw new InvalidOperationException("Error creating change from change.\r\n" +
                    $"ChangeId: {sourceChange.ChangeId}\r\n" +
                    $"ChangeType: {sourceChange.ChangeType}\r\n" +
                    $"EntityType: {sourceChange.EntityType}\r\n" +
                    $"Timeline: {sourceChange.TimelineState?.ToJson()}\r\n" +
                    $"Folder: {sourceChange.FolderState?.ToJson()}\r\n" +
                    $"Group: {sourceChange.GroupState?.ToJson()}\r\n" +
                    $"GroupList: {sourceChange.GroupListState?.ToJson()}\r\n" +
                    $"Activity: {sourceChange.ActivityState?.ToJson()}", ex);
            }
        }
    }
}
