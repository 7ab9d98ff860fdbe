/*
 * Tracking behaviour: what is recorded (window titles, private browsing, favicons) and how away
 * time is judged (sound as activity, idle time, AwayWhenInactiveFor, MinActivityDuration). It also
 * covers what is shown after unlock or overnight, and the nested Schedule, TrackingLists and
 * Screenshots. Every value is nullable and omitted from the JSON when null.
 */
using Newtonsoft.Json;

namespace Oblatix.CyveTor.Shared.UserSettings.Dto.Common
{
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class TrackingSettings
    {
        public bool? AllowOffTheRecord { get; set; }

        public bool? TrackWindowTitles { get; set; }

        public bool? TrackPrivateBrowsing { get; set; }

        public bool? TreatSoundAsActive { get; set; }

        public bool? TrackAwayWithIdleTime { get; set; }

        public int? AwayWhenInactiveFor { get; set; }

        public int? MinActivityDuration { get; set; }

        public bool? TrackFavicons { get; set; }

        public bool? ShowAwayViewAlwaysAfterUnlock { get; set; }

        public bool? ShowOvernightInactivity { get; set; }

        public TrackingScheduleDto Schedule { get; set; }

        public TrackingListsDto TrackingLists { get; set; }

        public TrackingScreenshots Screenshots { get; set; }
    }
}
