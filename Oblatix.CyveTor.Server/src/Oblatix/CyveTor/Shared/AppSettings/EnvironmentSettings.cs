using Newtonsoft.Json;

namespace Oblatix.CyveTor.Shared.AppSettings
{
    /// <summary>
    /// The "environment" settings: the id of the server's own environment.
    /// </summary>
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class EnvironmentSettings
    {
        public string EnvironmentId { get; set; }
    }
}
