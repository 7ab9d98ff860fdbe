using System;
using CyveTor.Server.Migrator.Migration.Target.Dto;

namespace Oblatix.CyveTor.Shared.Timelines.Diagnostics
{
    /// <summary>
    /// The stored TimelineEnvironment document: the migration part's shape (the environment and
    /// its display name as content), the rest in the row.
    /// </summary>
    public class TimelineEnvironmentDto : TargetTimelineEnvironmentDto
    {
        public string EnvironmentId { get; set; }

        public string Timestamp { get; set; }

        public DateTime UpdatedUtcTime { get; set; }
    }
}
