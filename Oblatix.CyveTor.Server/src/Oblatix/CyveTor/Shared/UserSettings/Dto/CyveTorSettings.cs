/*
 * A flat settings record: server address, credentials, license, data directory, database password,
 * four flags and the Upgrade check. The flags are plain bools rather than nullable ones, so any
 * flag that is not set reads as false.
 */
namespace Oblatix.CyveTor.Shared.UserSettings.Dto
{
    /// <summary>
    /// The clients' settings file of old (CyveTorSettings.xml).
    /// </summary>
    public class CyveTorSettings
    {
        public string ServerUrl { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }

        public string License { get; set; }

        public string DataDir { get; set; }

        public string DatabasePassword { get; set; }

        public bool AllowEdit { get; set; }

        public bool AllowOffTheRecord { get; set; }

        public bool ShowTrayIcon { get; set; }

        public bool EnableScreenshots { get; set; }

        public CyveTorSettingsUpgrade Upgrade { get; set; }
    }
}
