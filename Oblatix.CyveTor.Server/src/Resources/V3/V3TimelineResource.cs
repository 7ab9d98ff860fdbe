/*
 * Builds the API resource for one timeline. Both Create overloads return null for a null timeline,
 * fill the shared fields through PartialCreate, and then add links from CreateLinks. The first
 * overload attaches a change list. The second attaches entities and, when a time window and a
 * change id are all supplied, an updated-activities link. PartialCreate can also be called on its
 * own, which leaves Links, Changes and Entities null. Which links appear depends on whether the
 * requesting user owns the timeline and on edit access to server tag timelines.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Oblatix.CyveTor.Server.Links;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.Timelines;
using Oblatix.CyveTor.Shared.Timelines.ChangeLogs;
using Oblatix.CyveTor.Shared.Timelines.Diagnostics;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Resources.V3
{
    public class V3TimelineResource
    {
        /// <summary>
        /// Change-list variant. Owner must be non-null here because owner.UserId is read for the
        /// link check, even though V3UserResource.Create itself accepts null.
        /// </summary>
        public static V3TimelineResource Create(IUris uris, int userId, ServerUser owner,
            Timeline timeline, TimelineEnvironment timelineEnvironment, string updateState,
            Change[] changes, bool isServerTagTimeline, bool hasEditContentAccess)
        {
            // Checked before PartialCreate, which reads timeline members directly.
            if (timeline == null)
            {
                return null;
            }

            var result = PartialCreate(userId, owner, timeline, timelineEnvironment, updateState);
            result.Links = CreateLinks(uris, userId, owner.UserId, timeline.TimelineKey, isServerTagTimeline,
                hasEditContentAccess).ToArray();
            // A null changes array leaves Changes null rather than empty. Otherwise each change is
            // mapped through V3ChangeResource.Create in order.
            result.Changes = changes?.Select(V3ChangeResource.Create).ToArray();
            return result;
        }

        /// <summary>
        /// Entity variant: entities are attached as given, and Changes stays null. As in the other
        /// overload, owner must be non-null.
        /// </summary>
        public static V3TimelineResource Create(IUris uris, int userId, ServerUser owner,
            Timeline timeline, TimelineEnvironment timelineEnvironment, string updateState, V3EntityResource[] entities,
            DateTime? fromTime, DateTime? toTime, RandomSequence currentChangeId, bool isServerTagTimeline,
            bool hasEditContentAccess)
        {
            if (timeline == null)
            {
                return null;
            }

            var result = PartialCreate(userId, owner, timeline, timelineEnvironment, updateState);
            // Materialized as a list rather than an array so the optional updated-activities link
            // can be appended.
            var links = CreateLinks(uris, userId, owner.UserId, timeline.TimelineKey, isServerTagTimeline,
                hasEditContentAccess).ToList();

            // All three of fromTime, toTime and currentChangeId must be present; if any one is
            // null, the links are only those from CreateLinks.
            if (fromTime != null && toTime != null && currentChangeId != null)
            {
                links.Add(V3Link.Create("cyvetor/updatedactivities",
                    uris.TimelineUpdatedActivities(timeline.TimelineKey, fromTime.Value, toTime.Value,
                        currentChangeId)));
            }

            result.Links = links.ToArray();
            result.Entities = entities;
            return result;
        }

        /// <summary>
        /// Fills every field that depends only on the timeline, its environment and the update
        /// state. timelineEnvironment may be null: HomeEnvironment then falls back to
        /// timeline.EnvironmentId, and GetDeviceDisplayName receives null. timeline.Schema,
        /// timeline.PublicChangeLog and timeline.Properties are read directly, so they must be set.
        /// </summary>
        public static V3TimelineResource PartialCreate(int userId, ServerUser owner,
            Timeline timeline, TimelineEnvironment timelineEnvironment, string updateState)
        {
            return new V3TimelineResource
            {
                TimelineKey = timeline.TimelineKey,
                PublishKey = timeline.PublishKey,
                Name = timeline.Name,
                Owner = V3UserResource.Create(owner),
                Schema = V3TimelineSchemaResource.Create(timeline.Schema.Type),
                HomeEnvironment = V3SystemEnvironment.Create(timeline.EnvironmentId, timelineEnvironment?.Environment),
                DeviceDisplayName = timeline.GetDeviceDisplayName(timelineEnvironment),
                LastUpdate = V3TimelineUpdateResource.Create(timeline.LastUpdate),
                LastChangeId = timeline.GetLastChangeId()?.Format(),
                LastGarbageCollectedChangeId = timeline.PublicChangeLog.LastGarbageCollectedChangeId?.Format(),
                UpdateProtocol = TimelineUpdateProtocolParser.Format(timeline.UpdateProtocol),
                UpdateState = updateState,
                Timestamp = timeline.Timestamp.Format(),
                Properties = timeline.Properties.Any()
                    ? timeline.Properties.Values.Where(a => a.IsPublic).Select(V3TimelinePropertyResource.Create)
                        .ToArray()
                    : null
            };
        }

        /// <summary>
        /// Always yields self, getchanges and activities. It adds addchanges, with the same URI as
        /// getchanges, only when the requesting user is the owner. It adds editactivities, with the
        /// same URI as activities, only for a server tag timeline the user may edit. An owner
        /// viewing a non-tag timeline therefore gets four links.
        /// </summary>
        private static IEnumerable<V3Link> CreateLinks(IUris uris, int userId, int ownerId,
            string timelineKey, bool isServerTagTimeline, bool hasEditContentAccess)
        {
            yield return V3Link.Create("self", uris.Timeline(timelineKey));
            yield return V3Link.Create("cyvetor/getchanges", uris.TimelineChanges(timelineKey));
            yield return V3Link.Create("cyvetor/activities", uris.TimelineActivities(timelineKey));

            if (userId == ownerId)
            {
                yield return V3Link.Create("cyvetor/addchanges", uris.TimelineChanges(timelineKey));
            }

            if (isServerTagTimeline && hasEditContentAccess)
            {
                yield return V3Link.Create("cyvetor/editactivities", uris.TimelineActivities(timelineKey));
            }
        }

        public String TimelineKey { get; set; }

        public String PublishKey { get; set; }

        public String Name { get; set; }

        public V3UserResource Owner { get; set; }

        public V3TimelineSchemaResource Schema { get; set; }

        public V3SystemEnvironment HomeEnvironment { get; set; }

        public string DeviceDisplayName { get; set; }

        public V3TimelineUpdateResource LastUpdate { get; set; }

        /// <summary>
        /// Formatted form of timeline.GetLastChangeId(), null when that returns null.
        /// </summary>
        public string LastChangeId { get; set; }

        /// <summary>
        /// Null when the public change log's LastGarbageCollectedChangeId is null.
        /// </summary>
        public string LastGarbageCollectedChangeId { get; set; }

        public string UpdateProtocol { get; set; }

        public string UpdateState { get; set; }

        public string Timestamp { get; set; }

        /// <summary>
        /// None of the factory methods here set Republish, so it stays null after them.
        /// </summary>
        public bool? Republish { get; set; }

        public V3ChangeResource[] Changes { get; set; }

        public V3Link[] Links { get; set; }

        /// <summary>
        /// Null when the timeline has no properties at all, but an empty array when it has some and
        /// none are public. Only properties with IsPublic set are exposed.
        /// </summary>
        public V3TimelinePropertyResource[] Properties { get; set; }

        public V3EntityResource[] Entities { get; set; }
    }
}
