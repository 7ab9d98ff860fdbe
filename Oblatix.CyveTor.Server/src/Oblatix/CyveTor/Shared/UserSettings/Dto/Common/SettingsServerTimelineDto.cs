using Newtonsoft.Json;

namespace Oblatix.CyveTor.Shared.UserSettings.Dto.Common
{
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class SettingsServerTimelineDto
    {
        /// <summary>
        /// "server" for a timeline kept on the server, null for one kept on the device.
        /// </summary>
        public string Home { get; set; }

        public string SchemaName { get; set; }
    }
}
