using Newtonsoft.Json;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Settings
{
    /// <summary>
    /// License is "trial", "standard" or "name\nkey".
    /// </summary>
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class LicensingSettings
    {
        public string License { get; set; }
    }
}
