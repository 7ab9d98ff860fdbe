/*
 * Wraps the proxy settings; Json.NET leaves Proxy out while it is null.
 */
using Newtonsoft.Json;

namespace Oblatix.CyveTor.Shared.UserSettings.Dto.Common
{
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class ConnectionSettings
    {
        public ProxySettings Proxy { get; set; }
    }
}
