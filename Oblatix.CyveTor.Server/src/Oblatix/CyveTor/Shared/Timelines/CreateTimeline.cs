using Oblatix.CyveTor.Shared.SystemInformation;
using Oblatix.CyveTor.Shared.Timelines.ChangeLogs.Schema;

namespace Oblatix.CyveTor.Shared.Timelines
{
    /// <summary>
    /// What a new timeline is made of.
    /// </summary>
    public class CreateTimeline
    {
        public string TimelineKey { get; private set; }

        public string PublishKey { get; private set; }

        public SystemEnvironment Environment { get; private set; }

        public int OwnerId { get; private set; }

        public string Name { get; private set; }

        public ChangeLogSchema Schema { get; private set; }

        public TimelineProperty[] Properties { get; private set; }

        public SystemEnvironment UpdateEnvironment { get; private set; }

        /// <summary>
        /// A timeline whose change ids the server gives; a null publish key gets a new one.
        /// </summary>
        public static CreateTimeline ServerMaster(string timelineKey, string publishKey, SystemEnvironment environment, int ownerId, string name,
            ChangeLogSchema schema, TimelineProperty[] properties, SystemEnvironment updateEnvironment) => new CreateTimeline
        {
            TimelineKey = timelineKey,
            PublishKey = publishKey,
            Environment = environment,
            OwnerId = ownerId,
            Name = name,
            Schema = schema,
            Properties = properties,
            UpdateEnvironment = updateEnvironment
        };
    }
}
