using Oblatix.CyveTor.Shared.Timelines.ChangeLogs;

namespace Oblatix.CyveTor.Shared.Timelines
{
    public class TimelineChanges
    {
        public Timeline Timeline { get; }

        public Change[] Changes { get; }

        public TimelineChanges(Timeline timeline, Change[] changes)
        {
            Timeline = timeline;
            Changes = changes;
        }
    }
}
