using System;
using System.Dynamic;

namespace CyveTor.Server.Migrator.Migration.Source.Dto
{
    public class SourceTimelineDto
    {
        public int TimelineId { get; set; }

        public string TimelineKey { get; set; }

        public int OwnerId { get; set; }

        public DateTime UpdatedUtcTime { get; set; }

        public ExpandoObject ClientEnvironment { get; set; }

        public string UpdateStateKey { get; set; }

        public string UpdateStateData { get; set; }

        public SourceTimelineDetailsDto Details { get; set; }

        /// <summary>
        /// The latest change of the timeline entity; its TimelineState holds the name and type.
        /// </summary>
        public SourceChangeDto CurrentTimelineEntryChange { get; set; }
    }
}
