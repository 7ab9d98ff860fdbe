/*
 * The weekly tracking schedule as Day entries, each giving a weekday and its tracked ranges.
 */
using Newtonsoft.Json;

namespace Oblatix.CyveTor.Shared.UserSettings.Dto.Common
{
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class TrackingScheduleDto
    {
        public Day[] Days { get; set; }
    }
}
