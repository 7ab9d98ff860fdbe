using System;

namespace Oblatix.CyveTor.Server.Settings
{
    /// <summary>
    /// A per-owner override of RequiredPresenceSettings; a null part keeps the server's value.
    /// </summary>
    public class NullableRequiredPresenceSettings
    {
        public bool? Enabled { get; set; }

        public TimeSpan? StartTimeOfDay { get; set; }

        public TimeSpan? EndTimeOfDay { get; set; }
    }
}
