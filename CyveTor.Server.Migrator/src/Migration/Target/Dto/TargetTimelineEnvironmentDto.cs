using Oblatix.CyveTor.Shared.SystemInformation;
using Oblatix.CyveTor.Shared.Timelines.Diagnostics;

namespace CyveTor.Server.Migrator.Migration.Target.Dto
{
    public class TargetTimelineEnvironmentDto
    {
        public SystemEnvironment Environment { get; set; }

        public string DeviceDisplayName { get; set; }

        /// <summary>
        /// The update time and timestamp are kept in the row, not in the content.
        /// </summary>
        public static TargetTimelineEnvironmentDto CreateFrom(TimelineEnvironment timelineEnvironment)
            => new TargetTimelineEnvironmentDto
            {
                Environment = timelineEnvironment.Environment,
                DeviceDisplayName = timelineEnvironment.DeviceDisplayName
            };
    }
}
