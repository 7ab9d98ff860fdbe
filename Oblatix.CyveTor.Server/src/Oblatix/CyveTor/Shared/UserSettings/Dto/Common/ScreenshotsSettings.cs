/*
 * Screenshot storage options: on or off under two names, directory Dir, a size cap per environment
 * directory and the days kept; Json.NET omits null values.
 */
using Newtonsoft.Json;

namespace Oblatix.CyveTor.Shared.UserSettings.Dto.Common
{
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class ScreenshotsSettings
    {
        public bool? Enabled { get; set; }

        /// <summary>
        /// The deployment file's name for Enabled.
        /// </summary>
        public bool? EnableScreenshots { get; set; }

        public int? MaxEnvironmentDirSize { get; set; }

        public string Dir { get; set; }

        public int? KeepDays { get; set; }
    }
}
