using Newtonsoft.Json;

namespace Oblatix.CyveTor.Shared.UserSettings.Dto.Common
{
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class DatabaseSettings
    {
        /// <summary>
        /// The password the clients must use for their database, set by the server.
        /// </summary>
        public string ForcedPassword { get; set; }

        /// <summary>
        /// The deployment file's form of the database password.
        /// </summary>
        public string Password { get; set; }
    }
}
