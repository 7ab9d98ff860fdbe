namespace Oblatix.CyveTor.Shared.AppSettings
{
    /// <summary>
    /// The server's settings by name, over the dotted keys that ServerAppSettingsDefaults fills.
    /// </summary>
    public static class ServerAppSettingsExtensions
    {
        public static string GetEnvironmentEnvironmentId(this IGlobalAppSettingsSnapshot snapshot) => snapshot.Get<string>("environment.environmentId");
    }
}
