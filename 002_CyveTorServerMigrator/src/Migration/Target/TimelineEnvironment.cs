using System;
using Oblatix.CyveTor.Shared;

namespace CyveTor.Server.Migrator.Migration.Target
{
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
