/*
 * Exposes a timeline's last update as its UTC time plus the environment that made it; Create
 * returns null for a null update.
 */
using System;
using Oblatix.CyveTor.Shared.Timelines;

namespace Oblatix.CyveTor.Server.Resources.V3
{
    public class V3TimelineUpdateResource
    {
        public static V3TimelineUpdateResource Create(TimelineLastUpdate lastUpdate) =>
            lastUpdate == null
                ? null
                : new V3TimelineUpdateResource
                {
                    UpdatedUtcTime = lastUpdate.UpdatedUtcTime,
                    Environment = V3SystemEnvironment.Create(lastUpdate.Environment?.EnvironmentId,
                        lastUpdate.Environment)
                };

        public DateTimeOffset UpdatedUtcTime { get; set; }

        public V3SystemEnvironment Environment { get; set; }
    }
}
