using Newtonsoft.Json;

namespace Oblatix.CyveTor.Shared.AppSettings
{
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class PathsSettings
    {
        /// <summary>
        /// Left out of the JSON when null. The shared default is "Data".
        /// </summary>
        public string DataDir { get; set; }
    }
}
