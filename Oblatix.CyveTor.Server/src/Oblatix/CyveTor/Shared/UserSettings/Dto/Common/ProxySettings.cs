/*
 * Proxy credentials; a null Username or Password is left out of the JSON.
 */
using Newtonsoft.Json;

namespace Oblatix.CyveTor.Shared.UserSettings.Dto.Common
{
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class ProxySettings
    {
        public string Username { get; set; }

        public string Password { get; set; }
    }
}
