/*
 * Wraps the screenshot capture settings used by tracking; a null Settings is omitted.
 */
using Newtonsoft.Json;

namespace Oblatix.CyveTor.Shared.UserSettings.Dto.Common
{
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class TrackingScreenshots
    {
        public TrackingScreenshotsSettings Settings { get; set; }
    }
}
