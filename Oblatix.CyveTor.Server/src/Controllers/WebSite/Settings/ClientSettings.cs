using Newtonsoft.Json;
using Oblatix.CyveTor.Shared.Json;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Settings
{
    /// <summary>
    /// The stored client settings: their JSON and whether the server manages them.
    /// </summary>
    public class ClientSettings
    {
        public string Content { get; }

        public bool Enabled { get; }

        public ClientSettings(string content, bool enabled)
        {
            Content = content;
            Enabled = enabled;
        }

        public ClientSettingsDto DeserializeSettings() =>
            (string.IsNullOrEmpty(Content) ? null : JsonConvert.DeserializeObject<ClientSettingsDto>(Content, JsonSettings.Default)) ?? new ClientSettingsDto();
    }
}
