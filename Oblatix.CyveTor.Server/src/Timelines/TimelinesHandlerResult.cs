/*
 * Carries a timeline list query's output to its handler: timelines, timeline environments, and
 * server users keyed by int, which TimelinesHandlerHelper fills with UserId. The get-only
 * properties are set once by the constructor, which checks nothing for null.
 */
using System.Collections.Generic;
using Oblatix.CyveTor.Shared.Timelines;
using Oblatix.CyveTor.Shared.Timelines.Diagnostics;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Timelines
{
    public class TimelinesHandlerResult
    {
        public Timeline[] Timelines { get; }

        public TimelineEnvironment[] TimelineEnvironments { get; }

        public Dictionary<int, ServerUser> Users { get; }

        public TimelinesHandlerResult(Timeline[] timelines, TimelineEnvironment[] timelineEnvironments, Dictionary<int, ServerUser> users)
        {
            Timelines = timelines;
            TimelineEnvironments = timelineEnvironments;
            Users = users;
        }
    }
}
