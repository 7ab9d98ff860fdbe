/*
 * Carries one timeline with a timeline environment, an owner as ServerUser and an updating flag
 * from a handler to its caller. All four properties are get-only and set once by the constructor,
 * which checks none of them.
 */
using Oblatix.CyveTor.Shared.Timelines;
using Oblatix.CyveTor.Shared.Timelines.Diagnostics;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Timelines
{
    public class TimelineHandlerResult
    {
        public Timeline Timeline { get; }

        public TimelineEnvironment TimelineEnvironment { get; }

        public ServerUser Owner { get; }

        public bool IsUpdating { get; }

        public TimelineHandlerResult(Timeline timeline, TimelineEnvironment timelineEnvironment, ServerUser owner, bool isUpdating)
        {
            Timeline = timeline;
            TimelineEnvironment = timelineEnvironment;
            Owner = owner;
            IsUpdating = isUpdating;
        }
    }
}
