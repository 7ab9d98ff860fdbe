using System;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.SystemInformation;

namespace Oblatix.CyveTor.Shared.Timelines.Diagnostics
{
    /// <summary>
    /// Immutable. Timestamp is null until the environment is stored, because SaveAsync creates it
    /// with none.
    /// </summary>
    public class TimelineEnvironment
    {
        public SystemEnvironment Environment { get; }

        public string DeviceDisplayName { get; }

        public DateTime UpdatedUtcTime { get; }

        public RandomSequence Timestamp { get; }

        public TimelineEnvironment(SystemEnvironment environment, string deviceDisplayName, DateTime updatedUtcTime, RandomSequence timestamp)
        {
            Environment = environment;
            DeviceDisplayName = deviceDisplayName;
            UpdatedUtcTime = updatedUtcTime;
            Timestamp = timestamp;
        }
    }
}
