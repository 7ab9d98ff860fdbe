using System;

namespace Oblatix.CyveTor.Server.Settings
{
    /// <summary>
    /// The hours of the day people are expected at work ("workTime.requiredPresence").
    /// </summary>
    public class RequiredPresenceSettings
    {
        public bool Enabled { get; set; }

        public TimeSpan StartTimeOfDay { get; set; }

        public TimeSpan EndTimeOfDay { get; set; }
    }
}
