/*
 * Holds whether automatic version checks run; Json.NET omits the value while it is null.
 */
using Newtonsoft.Json;

namespace Oblatix.CyveTor.Shared.UserSettings.Dto.Common
{
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class AutomaticVersionCheckSettings
    {
        public bool? Enabled { get; set; }
    }
}
