/*
 * Tagging options, namely whether login is required and the reminder interval; null values are
 * omitted.
 */
using Newtonsoft.Json;

namespace Oblatix.CyveTor.Shared.UserSettings.Dto.Common
{
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class TaggingSettings
    {
        public bool? LoginRequired { get; set; }

        public int? ReminderInterval { get; set; }
    }
}
