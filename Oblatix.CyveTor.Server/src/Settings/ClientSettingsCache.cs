using Oblatix.CyveTor.Server.ClientSettings;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;

namespace Oblatix.CyveTor.Server.Settings
{
    /// <summary>
    /// The managed client settings with their ETag, made again whenever the settings change; null
    /// while the server does not manage client settings.
    /// </summary>
    public class ClientSettingsCache
    {
        public ClientSettingsCacheContent CachedSettings { get; private set; }

        public ClientSettingsCache(GlobalAppSettings globalAppSettings)
        {
            globalAppSettings.Subscribe(Refresh);
            Refresh(globalAppSettings.GetSnapshotForGlobalScope());
        }

        private void Refresh(IGlobalAppSettingsSnapshot snapshot)
        {
            var clientSettings = snapshot.GetClientSettings();
            CachedSettings = clientSettings.Enabled
                ? new ClientSettingsCacheContent(clientSettings.Content, HashHelper.GetHashAsBase64String(clientSettings.Content))
                : null;
        }
    }
}
