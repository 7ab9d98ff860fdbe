/*
 * Builds a serializable snapshot of one timeline environment. Create copies the device display
 * name and update time, renders the timestamp as text, flattens the environment into a string
 * dictionary through ToDictionary, and adds one self link built from the environment's id. All
 * properties are plain get/set so the object can be serialized and filled directly.
 */
using System;
using System.Collections.Generic;
using Oblatix.CyveTor.Server.Links;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.Timelines.Diagnostics;

namespace Oblatix.CyveTor.Server.Resources.V3
{
    public class V3EnvironmentGetResource
    {
        public static V3EnvironmentGetResource Create(IUris uris, TimelineEnvironment timelineEnvironment) => new V3EnvironmentGetResource
        {
            DeviceDisplayName = timelineEnvironment.DeviceDisplayName,
            UpdatedUtcTime = timelineEnvironment.UpdatedUtcTime,
            TimeStamp = timelineEnvironment.Timestamp.ToString(),
            Environment = timelineEnvironment.Environment.ToDictionary(),
            Links = new[]
            {
                V3Link.Create("self", uris.Environment(timelineEnvironment.Environment.EnvironmentId))
            }
        };

        public String DeviceDisplayName { get; set; }

        public DateTimeOffset UpdatedUtcTime { get; set; }

        /// <summary>
        /// Holds the result of the timestamp's ToString, not the timestamp object, so clients
        /// receive it as text.
        /// </summary>
        public String TimeStamp { get; set; }

        public Dictionary<string, string> Environment { get; set; }

        public V3Link[] Links { get; set; }
    }
}
