/*
 * Builds the timeline list for one requesting user. The environments are indexed by id first. Each
 * timeline then becomes a V3TimelineResource: its owner is looked up through getUser and its home
 * environment by EnvironmentId. The callbacks decide its update state, tag-timeline flag and edit
 * access per timeline key. No changes are attached, since null is passed for them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Oblatix.CyveTor.Server.Handlers.Api;
using Oblatix.CyveTor.Server.Links;
using Oblatix.CyveTor.Shared.Timelines;
using Oblatix.CyveTor.Shared.Timelines.ChangeLogs;
using Oblatix.CyveTor.Shared.Timelines.Diagnostics;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Resources.V3
{
    public class V3TimelinesResource
    {
        public static V3TimelinesResource Create(IUris uris, 
            int userId,
            Timeline[] timelines,
            TimelineEnvironment[] timelineEnvironments,
            Func<int, ServerUser> getUser,
            Func<string, bool> isUpdating,
            Func<string, bool> isServerTagTimeline,
            Func<string, bool> hasEditContentAccess)
        {
            // ToDictionary needs a non-null array and throws on duplicate or null environment ids.
            // A timeline whose environment is absent gets null from GetValueOrDefault, and its
            // home environment then falls back to its own EnvironmentId.
            var timelineEnvironmentByEnvironmentId = timelineEnvironments.ToDictionary(a => a.Environment.EnvironmentId);
            return new V3TimelinesResource
            {
                Timelines = timelines?.Select(a => V3TimelineResource.Create(uris, 
                    userId,
                    getUser(a.OwnerId),
                    a,
                    timelineEnvironmentByEnvironmentId.GetValueOrDefault(a.EnvironmentId), 
                    TimelineUpdateState.Get(isUpdating(a.TimelineKey)), null, isServerTagTimeline(a.TimelineKey), 
                    hasEditContentAccess(a.TimelineKey))).ToArray() ?? new V3TimelineResource[0]
            };
        }

        /// <summary>
        /// An empty array, not null, when timelines is null. getUser must return a non-null owner
        /// for each timeline, because V3TimelineResource.Create reads its UserId.
        /// </summary>
        public V3TimelineResource[] Timelines { get; set; }
    }
}
