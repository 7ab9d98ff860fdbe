/*
 * Builds rows for one Document table in which each record is a typed JSON document identified by
 * DocumentType and Id. The public factories map source DTOs to target DTOs: users, timesheets,
 * teams, server folders, timelines and change logs. They pass these to a private CreateDbRow,
 * which serializes with camel-cased names and omitted nulls, or writes "{}" when there is no
 * content. Every row then goes through CreateDbRowWithStringContent. It fills a fresh GUID when no
 * Key is given and stamps UpdatedUtcTime with the current UTC time unless one is supplied. It also
 * formats the optional RandomSequence into the Timestamp column.
 */
using Oblatix.CyveTor.Shared.SystemInformation;
using Oblatix.CyveTor.Shared.Timelines.Diagnostics;
using Oblatix.CyveTor.Shared;
using CyveTor.Server.Migrator.Infrastructure;
using CyveTor.Server.Migrator.Infrastructure.Database;
using CyveTor.Server.Migrator.Migration.Source.Dto;
using CyveTor.Server.Migrator.Migration.Source.Dto.EntityStates;
using CyveTor.Server.Migrator.Migration.Target.Dto;
using CyveTor.Server.Migrator.Migration.Target.Schemas;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CyveTor.Server.Migrator.Migration.Target.Tables
{
    public static class DocumentTable
    {
        /// <summary>
        /// Shared by every serialized document; ignoring nulls keeps absent optional properties out
        /// of the stored JSON.
        /// </summary>
        private static readonly JsonSerializerSettings _serializerSettings = new JsonSerializerSettings
        {
            NullValueHandling = NullValueHandling.Ignore,
            ContractResolver = new DocumentContractResolver()
        };

        /// <summary>
        /// DbRow.Create below receives its values in this same column order.
        /// </summary>
        public static readonly DbTable Table = DbTable.Create("Document",
            DbColumn.Create<string>("DocumentType"),
            DbColumn.Create<string>("Id"),
            DbColumn.Create<string>("Key"),
            DbColumn.Create<string>("IndexValue"),
            DbColumn.Create<string>("Owner"),
            DbColumn.Create<DateTime>("UpdatedUtcTime"),
            DbColumn.Create<string>("Timestamp"),
            DbColumn.Create<string>("Content"));

        /// <summary>
        /// These singleton settings documents use Id "0" and take content that is already a string,
        /// bypassing the JSON serializer.
        /// </summary>
        public static DbRow CreateServerSettingsRow(string serverSettings)
            => CreateDbRowWithStringContent("ServerSettings", "0", null, null, null, serverSettings, RandomSequence.CreateNew());

        public static DbRow CreateTagCombinationListSourceSettings(string tagCombinationListSourceSettings)
            => CreateDbRowWithStringContent("TagCombinationListSourceSettings", "0", null, null, null, 
                tagCombinationListSourceSettings, RandomSequence.CreateNew());

        public static DbRow CreateTagCombinationList(string tagCombinationList)
            => CreateDbRowWithStringContent("TagCombinationList", "0", null, null, null, 
                tagCombinationList, RandomSequence.CreateNew());

        /// <summary>
        /// Unlike the string settings above, work-free dates are wrapped in a DTO and serialized.
        /// </summary>
        public static DbRow CreateWorkFreeDatesRow(DateTime[] workFreeDates) => 
            CreateDbRow("WorkFreeDates", "0", null, null, null,
                new WorkFreeDatesDto { WorkFreeDates = workFreeDates }, RandomSequence.CreateNew());

        /// <summary>
        /// The Key is the source user key with a "Windows/" prefix; key abc gives "Windows/abc".
        /// </summary>
        public static DbRow CreateDbRow(this SourceUserDto user)
            => CreateDbRow("User", user.UserId.ToString(), $"Windows/{user.UserKey}", null, null,
                new TargetUserDto { Username = user.Username, Name = user.Name }, RandomSequence.CreateNew());

        /// <summary>
        /// The Id and owner come from the caller, not the timesheet, and the source timesheet DTO
        /// itself is serialized as content.
        /// </summary>
        public static DbRow CreateDbRow(this SourceTimesheetDto timesheet, int timesheetId, int ownerId) 
            => CreateDbRow("Timesheet", timesheetId.ToString(), null, null, ownerId.ToString(), timesheet, RandomSequence.CreateNew());

        /// <summary>
        /// The Id is role, resource type, resource and member joined by commas, and IndexValue
        /// drops the member. Role 1, type 2, resource 3, member 4 gives Id "1,2,3,4" and index
        /// "1,2,3". Content is "{}" and no Timestamp is written.
        /// </summary>
        public static DbRow CreateDbRow(this SourceServerRoleMemberDto serverRoleMember) => CreateDbRow("ServerRoleMember",
                $"{serverRoleMember.ServerRoleId},{serverRoleMember.ResourceType},{serverRoleMember.ResourceId},{serverRoleMember.MemberId}", null,
                $"{serverRoleMember.ServerRoleId},{serverRoleMember.ResourceType},{serverRoleMember.ResourceId}", null, null, null);

        /// <summary>
        /// Empty device names become null so the serializer leaves them out.
        /// </summary>
        public static DbRow CreateDbRow(this SourceTeamDto team, SourceTeamMemberDto[] teamMembers) => CreateDbRow(
            "Team", team.TeamId.ToString(), null, null, null, new TargetTeamDto { Name = team.Name, Members = teamMembers.Select(
                teamMember => new TargetTeamMemberDto { MemberId = teamMember.MemberId, DeviceName = teamMember.DeviceName == "" ? null : teamMember.DeviceName}).ToArray() }, 
            RandomSequence.CreateNew());

        /// <summary>
        /// Server folders become Category documents keyed by folder name, with "{}" content.
        /// </summary>
        public static DbRow CreateDbRow(this SourceServerFolderDto serverFolder)
            => CreateDbRow("Category", serverFolder.ServerFolderId.ToString(), serverFolder.Name, null, null, null, RandomSequence.CreateNew());

        /// <summary>
        /// The Id hashes the upper-cased display key, so keys differing only in case give the same
        /// Id. IndexValue holds the server folder id.
        /// </summary>
        public static DbRow CreateDbRow(this SourceServerFolderGroupDto serverFolderGroup) => CreateDbRow("CategoryGroup",
            $"{serverFolderGroup.TimelineType}/{HashHelper.GetHashAsBase32String(serverFolderGroup.DisplayKey.ToUpperInvariant())}", null,
            serverFolderGroup.ServerFolderId.ToString(), null, new TargetCategoryGroupDto { Key = serverFolderGroup.DisplayKey, GroupType = serverFolderGroup.GroupType }, RandomSequence.CreateNew());

        /// <summary>
        /// Needs the current entry change's timeline state, which supplies the display name and the
        /// type names for the schema lookup. Undo change logs start empty and the update protocol
        /// is fixed to "Activities".
        /// </summary>
        public static DbRow CreateTimelineDbRow(this SourceTimelineDto timeline, string publishKey, string publicChangeLogKey)
        {
            var environment = SystemEnvironment.CreateFromLegacy(timeline.ClientEnvironment);
            return CreateDbRow("Timeline", timeline.TimelineKey, null, null, timeline.OwnerId.ToString(),
                new TargetTimelineDto
                {
                    PublishKey = publishKey,
                    EnvironmentId = environment.EnvironmentId,
                    Name = timeline.CurrentTimelineEntryChange.TimelineState.DisplayName,
                    Schema = TargetTimelineSchemaDto.CreateFrom(TimelineTypeSchemaMap.GetSchema(
                        timeline.CurrentTimelineEntryChange.TimelineState.TypeName,
                        timeline.CurrentTimelineEntryChange.TimelineState.GenericTypeName)),
                    PublicChangeLog = new TargetTimelineChangeLogDto { ChangeLogKey = publicChangeLogKey },
                    UndoChangeLogs = new TargetTimelineChangeLogDto[0],
                    UndoChangeLogUnusedUtcTimes = new KeyValuePair<string, DateTime>[0],
                    UpdateProtocol = "Activities"
                },
                RandomSequence.CreateNew());
        }

        /// <summary>
        /// Legacy timeline rows store the numeric timeline id as Key beside the timeline key as Id.
        /// </summary>
        public static DbRow CreateLegacyTimelineDbRow(this SourceTimelineDto timeline, string publishKey)
            => CreateDbRow("LegacyTimeline", timeline.TimelineKey, timeline.TimelineId.ToString(), null, timeline.OwnerId.ToString(),
                new TargetLegacyTimelineDto { PublishKey = publishKey }, RandomSequence.CreateNew());

        /// <summary>
        /// A null timestamp leaves the Timestamp column null for this row.
        /// </summary>
        public static DbRow CreateDeviceUpdateStateDbRow(this SourceTimelineDto timeline)
            => CreateDbRow("DeviceUpdateState", timeline.TimelineKey, null, null, null,
                new TargetDeviceUpdateStateDto { UpdateKey = timeline.UpdateStateKey, UpdateData = timeline.UpdateStateData }, null);

        public static DbRow CreateTimelineEnvironmentDbRow(this SourceTimelineDto timeline)
        {
            var environment = SystemEnvironment.CreateFromLegacy(timeline.ClientEnvironment);
            // The environment id is the document Id, so timelines sharing an environment yield
            // rows with the same Id; device name is null when Details is absent.
            return CreateDbRow("TimelineEnvironment", environment.EnvironmentId, null, null, null,
                TargetTimelineEnvironmentDto.CreateFrom(new TimelineEnvironment(environment, 
                    timeline.Details?.DeviceDisplayName, DateTime.MinValue, null)),
                RandomSequence.CreateNew());
        }

        public static DbRow CreateTimelineLastUpdateDbRow(this SourceTimelineDto timeline)
        {
            var environment = SystemEnvironment.CreateFromLegacy(timeline.ClientEnvironment);
            // UpdatedUtcTime comes from the source timeline rather than the current time.
            return CreateDbRow("TimelineLastUpdate", timeline.TimelineKey, null, null, null,
                new TargetTimelineLastUpdateDto { Environment = environment }, 
                null, timeline.UpdatedUtcTime);
        }

        public static DbRow CreateTimelineHistoryEntryDbRow(this SourceTimelineDto timeline, string timelinePublishKey, int timelineHistoryId)
        {
            var environment = SystemEnvironment.CreateFromLegacy(timeline.ClientEnvironment);
            // An ExpandoObject carries the ownerId and reason details without a dedicated DTO
            // type.
            dynamic eventDetails = new System.Dynamic.ExpandoObject();
            eventDetails.ownerId = timeline.OwnerId;
            eventDetails.reason = "Migrate";
            // IndexValue is the timeline key, so all history entries of one timeline share it.
            return CreateDbRow("TimelineHistory", timelineHistoryId.ToString(), null, timeline.TimelineKey, null,
                new TargetTimelineHistoryEntryDto
                {
                    TimelinePublishKey = timelinePublishKey,
                    EventType = "TimelineCreated",
                    EventDetails = eventDetails,
                    Environment = environment
                },
                null);
        }

        /// <summary>
        /// A null firstChangeId means an empty change log: CommitedRange is omitted and Sequence
        /// falls back to 0. When firstChangeId is set, lastChangeId is dereferenced too, so both
        /// must be given together.
        /// </summary>
        public static DbRow CreateChangeLogDbRow(this SourceTimelineDto timeline, string changeLogKey, RandomSequence firstChangeId, 
            RandomSequence lastChangeId, int lastEntityId, int contentSize)
        {
            dynamic eventDetails = new System.Dynamic.ExpandoObject();
            eventDetails.ownerId = timeline.OwnerId;
            eventDetails.reason = "Migrate";
            return CreateDbRow("ChangeLog", changeLogKey, null, null, null,
                new TargetChangeLogDto
                {
                    CommitedRange = firstChangeId != null
                        ? new RandomSequenceRangeDto
                        {
                            From = firstChangeId.Format(),
                            To = lastChangeId.Format()
                        }
                        : null,
                    Sequence = lastChangeId?.Sequence ?? 0,
                    EntityId = lastEntityId,
                    ContentSize = contentSize
                },
                RandomSequence.CreateNew());
        }

        /// <summary>
        /// Null content becomes "{}", so Content always holds a JSON object for rows built here.
        /// </summary>
        private static DbRow CreateDbRow(string documentType, string id, string key, string indexValue, string owner, object content,
            RandomSequence timestamp, DateTime? updatedUtcTime = null)
            => CreateDbRowWithStringContent(documentType, id, key, indexValue, owner,
                content == null ? "{}" : Serialize(content), timestamp, updatedUtcTime);

        /// <summary>
        /// The UTC value is only relabelled as Local kind, not converted, so the clock value is
        /// stored unchanged.
        /// </summary>
        private static DbRow CreateDbRowWithStringContent(string documentType, string id, string key, string indexValue, string owner, 
            string content, RandomSequence timestamp, DateTime? updatedUtcTime = null) 
            => DbRow.Create(documentType, id, key ?? Guid.NewGuid().ToString(), indexValue, owner, 
                DateTime.SpecifyKind(updatedUtcTime ?? DateTime.UtcNow, DateTimeKind.Local), timestamp?.Format(), content);

        private static string Serialize(object document) => JsonConvert.SerializeObject(document, _serializerSettings);
    }
}
