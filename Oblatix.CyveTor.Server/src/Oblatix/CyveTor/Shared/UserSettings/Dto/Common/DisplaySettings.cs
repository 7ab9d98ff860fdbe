/*
 * Display options: the day start shift and the time span formats for statistics and day summaries;
 * unset values are left out of the JSON.
 */
using Oblatix.CyveTor.Shared.AppSettings;
using Newtonsoft.Json;

namespace Oblatix.CyveTor.Shared.UserSettings.Dto.Common
{
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class DisplaySettings
    {
        public int? DayStartShift { get; set; }

        public TimeSpanFormat? StatisticsTimeSpanFormat { get; set; }

        public TimeSpanFormat? DaySummaryTimeSpanFormat { get; set; }
    }
}
