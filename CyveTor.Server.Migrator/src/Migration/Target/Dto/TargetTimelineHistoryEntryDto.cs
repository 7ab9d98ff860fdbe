/*
 * One history event of a published timeline: the timeline's publish key, an event type, free-form
 * event details and a system environment.
 */
using Oblatix.CyveTor.Shared.SystemInformation;

namespace CyveTor.Server.Migrator.Migration.Target.Dto
{
    public class TargetTimelineHistoryEntryDto
    {
        public string TimelinePublishKey { get; set; }

        public string EventType { get; set; }

        public object EventDetails { get; set; }

        public SystemEnvironment Environment { get; set; }
    }
}
