namespace Oblatix.CyveTor.Shared.AppSettings
{
    public static class SharedAppSettingsExtensions
    {
        public static void SetSharedDefaults(this GlobalAppSettings appSettings)
        {
            // Each Update returns a new instance, so the chain must be assigned back. These values
            // lose to anything stored or read-only.
            appSettings.Defaults = appSettings.Defaults
                .Update("authentication.type", "CyveTor")
                .Update("demo.enabled", false)
                .Update("web.url", "http://localhost:5000/")
                .Update("paths.dataDir", "Data");
        }

        /// <summary>
        /// "CyveTor" for the program's own users, "Windows" for Windows sign-in.
        /// </summary>
        public static string AuthenticationType(this IGlobalAppSettingsSnapshot snapshot) => snapshot.Get<string>("authentication.type");

        /// <summary>
        /// Null when unset, since no default is set for it.
        /// </summary>
        public static string[] AuthenticationProtocols(this IGlobalAppSettingsSnapshot snapshot) => snapshot.Get<string[]>("authentication.protocols");

        public static bool DemoEnabled(this IGlobalAppSettingsSnapshot snapshot) => snapshot.Get<bool>("demo.enabled");

        public static string GetWebUrl(this IGlobalAppSettingsSnapshot snapshot) => snapshot.Get<string>("web.url");

        public static string GetDataDir(this IGlobalAppSettingsSnapshot snapshot) => snapshot.Get<string>("paths.dataDir");
    }
}
