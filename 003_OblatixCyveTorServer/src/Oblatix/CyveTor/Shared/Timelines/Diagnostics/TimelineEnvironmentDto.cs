using System;
using Oblatix.CyveTor.Shared.SystemInformation;

namespace Oblatix.CyveTor.Shared.Timelines.Diagnostics
{
    /// <summary>
    /// The stored TimelineEnvironment document: the environment and its display name as content,
    /// the rest in the row.
    /// </summary>
    public class TimelineEnvironmentDto
    {
        public string EnvironmentId { get; set; }

        public SystemEnvironment Environment { get; set; }

        public string DeviceDisplayName { get; set; }

        public string Timestamp { get; set; }

        public DateTime UpdatedUtcTime { get; set; }
    }
}
