/*
 * Notification and tray options, plus what the client does when its window closes through
 * TrackOnClose and LockOnClose; unset values stay null and are omitted from the JSON.
 */
using Newtonsoft.Json;

namespace Oblatix.CyveTor.Shared.UserSettings.Dto.Common
{
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class PrivacyAndNotificationsSettings
    {
        public bool? ComingFromAwayNotification { get; set; }

        public bool? ShowTrayIcon { get; set; }

        public bool? ShowAwayViewIfStopwatchIsRunning { get; set; }

        public TrackOnClose? TrackOnClose { get; set; }

        public LockOnClose? LockOnClose { get; set; }
    }
}
