using System.Text.RegularExpressions;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json.Linq;

namespace Oblatix.CyveTor.Shared.AppSettings.ConfigurationSource
{
    /// <summary>
    /// Hands the program's global settings to ASP.NET configuration, "web.url" as "web:url" and
    /// array items as "a:b:0".
    /// </summary>
    public class GlobalAppSettingsConfigurationSource : IConfigurationSource
    {
        private readonly GlobalAppSettings _globalAppSettings;

        public GlobalAppSettingsConfigurationSource(GlobalAppSettings globalAppSettings)
        {
            _globalAppSettings = globalAppSettings;
        }

        public IConfigurationProvider Build(IConfigurationBuilder builder) => new Provider(_globalAppSettings);

        private class Provider : ConfigurationProvider
        {
            private readonly GlobalAppSettings _globalAppSettings;

            public Provider(GlobalAppSettings globalAppSettings)
            {
                _globalAppSettings = globalAppSettings;
                // Each settings change reloads the data and signals ASP.NET configuration to pick
                // it up.
                _globalAppSettings.Subscribe(_ => { Load(); OnReload(); });
            }

            public override void Load()
            {
                // Only the global scope is read, whatever the scopes of the current call.
                var root = _globalAppSettings.GetSettings(SettingsScope.GlobalScopes).ToJObject();
                // Cleared first so that keys removed from the settings also vanish from
                // configuration.
                Data.Clear();
                foreach (var value in root.Descendants())
                {
                    // Objects and arrays give no entry, and nulls are skipped. Example: path
                    // "web.urls[1]" becomes key "web:urls:1".
                    if (value is JValue jValue && jValue.Type != JTokenType.Null)
                        Data[Regex.Replace(jValue.Path, @"\[(\d+)\]", ".$1").Replace('.', ':')] = jValue.ToString();
                }
            }
        }
    }
}
