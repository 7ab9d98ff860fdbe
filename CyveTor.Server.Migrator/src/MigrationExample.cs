/*
 * Runs a sample migration on records built in code: a timeline with a client environment, and two
 * folder changes that become target changes. It then prints the rows they produce for the
 * document, change log content, change log change, entity source map and registry tables. Each row
 * is printed as one serialized object that pairs the table name with a map from column name to
 * value.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using CyveTor.Server.Migrator.Infrastructure.ConsoleLogging;
using CyveTor.Server.Migrator.Infrastructure.Database;
using CyveTor.Server.Migrator.Migration.Source.Dto;
using CyveTor.Server.Migrator.Migration.Source.Dto.EntityStates;
using CyveTor.Server.Migrator.Migration.Target;
using CyveTor.Server.Migrator.Migration.Target.Tables;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.Timelines.ChangeLogs;

namespace CyveTor.Server.Migrator
{
    /// <summary>
    /// Builds the target rows of a user, a team, a timeline with its change log and a registry key
    /// from source records made here, and prints them as JSON lines (--migration-example).
    /// </summary>
    public static class MigrationExample
    {
        public static void Run()
        {
            // Set before anything is printed, so every later ConsoleWriter.Serializable call
            // writes JSON.
            ConsoleWriter.UseSerializableOutput = true;
            ConsoleWriter.Serializer = "json";

            // An ExpandoObject lets the environment carry any set of named members, as a client's
            // loose environment does.
            dynamic environment = new ExpandoObject();
            environment.databaseId = "example-environment";
            environment.deviceName = "PC-1";
            environment.operatingSystem = "Windows";
            environment.operatingSystemVersion = "10.0";
            environment.dotNetVersion = "4.8";
            // CurrentTimelineEntryChange carries the timeline's name and type; the type name Tags
            // is one of the names TimelineTypeSchemaMap knows.
            var timeline = new SourceTimelineDto
            {
                TimelineId = 1, TimelineKey = "timeline-1", OwnerId = 1, UpdatedUtcTime = DateTime.UtcNow, ClientEnvironment = environment,
                Details = new SourceTimelineDetailsDto { DeviceDisplayName = "Office PC" },
                CurrentTimelineEntryChange = new SourceChangeDto { TimelineState = new TimelineEntityState { DisplayName = "Work", TypeName = "Tags" } }
            };

            // A folder created and then renamed: two legacy changes become a create and an update.
            var changeLogKey = "changelog-1";
            // Kept apart from changeId so the change log row gets both the first and the last id
            // used.
            var firstChangeId = RandomSequence.CreateNew();
            var changeId = firstChangeId;
            // Passed to CreateChange and updated after each change, so each call sees the entity's
            // previous change.
            var lastChangeByEntityId = new Dictionary<int, Change>();
            // Each content row holds a number counted from 1 and the serialized change values as
            // bytes; their lengths are summed later for the content size.
            var contentRows = new List<DbRow>();
            foreach (var (changeType, name) in new[] { (LegacyChangeType.New, "Projects"), (LegacyChangeType.Modified, "Customer projects") })
            {
                // The source ChangeId counts 1, then 2, from the rows added so far; both changes
                // target folder 7 with the key projects.
                var sourceChange = new SourceChangeDto { ChangeId = contentRows.Count + 1, ChangeType = changeType, EntityType = LegacyEntityType.Folder,
                    EntityId = 7, FolderState = new FolderEntityState { Name = name, Key = "projects" } };
                // The first change takes firstChangeId itself and each later one advances with
                // Next, so two changes use the first id and its successor.
                if (contentRows.Count > 0)
                    changeId = changeId.Next();
                var change = sourceChange.CreateChange(lastChangeByEntityId, changeId);
                // Recorded only after CreateChange, so that call sees the previous change and not
                // the current one.
                lastChangeByEntityId[change.EntityId] = change;
                // The row number is read before Add, so the rows are numbered 1 and 2.
                contentRows.Add(DbRow.Create(contentRows.Count + 1, ValueSerializer.Serialize(change.Values)));
            }

            // One document table takes rows of several kinds: the user, the team with its one
            // member, the timeline, its environment, a history entry and the change log, whose
            // size sums Values[1] of every content row.
            Print(DocumentTable.Table,
                new SourceUserDto { UserId = 1, UserKey = "S-1-5-21-1", Username = "DOMAIN\\jane", Name = "Jane" }.CreateDbRow(),
                new SourceTeamDto { TeamId = 1, Name = "Office" }.CreateDbRow(new[] { new SourceTeamMemberDto { MemberId = 1, DeviceName = "" } }),
                timeline.CreateTimelineDbRow("publish-1", changeLogKey),
                timeline.CreateTimelineEnvironmentDbRow(),
                timeline.CreateTimelineHistoryEntryDbRow("publish-1", 1),
                timeline.CreateChangeLogDbRow(changeLogKey, firstChangeId, changeId, 7, contentRows.Sum(r => ((byte[])r.Values[1]).Length)));
            // Tables that belong to one change log are named by adding the change log key, here
            // ChangeLogContent_changelog-1.
            Print(ChangeLogContentTable.Table("ChangeLogContent_" + changeLogKey), contentRows.ToArray());
            // Two rows, one for each of the two content rows.
            Print(ChangeLogChangeTable.Table("ChangeLogChange_" + changeLogKey), DbRow.Create(1, 1), DbRow.Create(2, 2));
            // The legacy entity type is cast to its byte value and the source id is written as
            // text, while the entity id stays an int.
            Print(EntitySourceMapTable.Table("EntitySourceMap_" + changeLogKey), DbRow.Create((int)LegacyEntityType.Folder, "7", 7, 2));
            Print(RegistryTable.Table, RegistryTable.CreateDbRow("Migration/" + timeline.TimelineKey));
        }

        /// <summary>
        /// Zip pairs column names with row values by position and stops at the shorter list, so
        /// extra values or columns are dropped; ToDictionary throws if two columns share a name.
        /// </summary>
        private static void Print(DbTable table, params DbRow[] rows)
        {
            foreach (var row in rows)
                ConsoleWriter.Serializable(new { table = table.Name, row = table.Columns.Zip(row.Values).ToDictionary(a => a.First.Name, a => a.Second) });
        }
    }
}
