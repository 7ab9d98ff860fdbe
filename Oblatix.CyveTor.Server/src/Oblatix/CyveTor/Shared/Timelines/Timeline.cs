using System.Collections.Generic;
using Oblatix.CyveTor.Shared.Timelines.ChangeLogs.Schema;
using Oblatix.CyveTor.Shared.Timelines.Diagnostics;

namespace Oblatix.CyveTor.Shared.Timelines
{
    /// <summary>
    /// A timeline that a client publishes: its key, the publish key reports use, the owner, the
    /// environment it belongs to, its schema and its public change log.
    /// </summary>
    public class Timeline
    {
        public string TimelineKey { get; }

        public string PublishKey { get; }

        public int OwnerId { get; }

        public string EnvironmentId { get; }

        public string Name { get; }

        public ChangeLogSchema Schema { get; }

        public TimelineChangeLog PublicChangeLog { get; }

        public TimelineUpdateProtocol UpdateProtocol { get; }

        public TimelineLastUpdate LastUpdate { get; }

        public RandomSequence Timestamp { get; }

        public IReadOnlyDictionary<string, TimelineProperty> Properties { get; }

        public Timeline(string timelineKey, string publishKey, int ownerId, string environmentId, string name, ChangeLogSchema schema,
            TimelineChangeLog publicChangeLog, TimelineUpdateProtocol updateProtocol, TimelineLastUpdate lastUpdate, RandomSequence timestamp,
            IReadOnlyDictionary<string, TimelineProperty> properties)
        {
            TimelineKey = timelineKey;
            PublishKey = publishKey;
            OwnerId = ownerId;
            EnvironmentId = environmentId;
            Name = name;
            Schema = schema;
            PublicChangeLog = publicChangeLog;
            UpdateProtocol = updateProtocol;
            LastUpdate = lastUpdate;
            Timestamp = timestamp;
            Properties = properties;
        }

        /// <summary>
        /// Null while no change was committed.
        /// </summary>
        public RandomSequence GetLastChangeId() => PublicChangeLog.LastChangeId;

        /// <summary>
        /// The name given to the environment, else the device's own name.
        /// </summary>
        public string GetDeviceDisplayName(TimelineEnvironment timelineEnvironment) =>
            timelineEnvironment?.DeviceDisplayName ?? timelineEnvironment?.Environment?.DeviceName;
    }
}
