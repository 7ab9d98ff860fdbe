/*
 * Holds the obsolete setup page's deployment file sections and turns them into a CyveTorSettings
 * object for clients. Six sections start as empty objects, while Paths, Database and Server start
 * null. AssertValid checks the server URL. AssertNotNull fills in null sections before the object
 * is used, adding Paths and Database only for display. CreateCyveTorSettingsFromJson reads each
 * section and falls back to fixed defaults where a section is null.
 */
using System;
using Newtonsoft.Json;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.UserSettings.Dto;
using Oblatix.CyveTor.Shared.UserSettings.Dto.Common;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Settings.Obsolete
{
    /// <summary>
    /// The obsolete setup page's deployment file, from which the clients' CyveTorSettings.xml is
    /// made.
    /// </summary>
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class JsonDeploymentFile
    {
        /// <summary>
        /// Paths, Database and Server have no initializer, so a file that omits them leaves them
        /// null until AssertNotNull runs.
        /// </summary>
        public PathsSettings Paths { get; set; }

        public GeneralSettings General { get; set; } = new GeneralSettings();

        public TrackingSettings Tracking { get; set; } = new TrackingSettings();

        public DatabaseSettings Database { get; set; }

        public PrivacyAndNotificationsSettings PrivacyAndNotifications { get; set; } = new PrivacyAndNotificationsSettings();

        public LicensingSettings Licensing { get; set; } = new LicensingSettings();

        public AutomaticVersionCheckSettings AutomaticVersionCheck { get; set; } = new AutomaticVersionCheckSettings();

        public ScreenshotsSettings Screenshots { get; set; } = new ScreenshotsSettings();

        public SettingsServer Server { get; set; }

        /// <summary>
        /// Throws when the server URL is not an absolute http(s) URL.
        /// </summary>
        public void AssertValid()
        {
            if (Server?.Url != null && !(Uri.TryCreate(Server.Url, UriKind.Absolute, out var url) && url.Scheme.StartsWith("http")))
                throw new InvalidOperationException($"Invalid server URL: {Server.Url}");
        }

        /// <summary>
        /// Creates the missing sections; Paths and Database only for display.
        /// </summary>
        public void AssertNotNull(bool forDisplay = false)
        {
            General ??= new GeneralSettings();
            Tracking ??= new TrackingSettings();
            PrivacyAndNotifications ??= new PrivacyAndNotificationsSettings();
            Licensing ??= new LicensingSettings();
            AutomaticVersionCheck ??= new AutomaticVersionCheckSettings();
            Screenshots ??= new ScreenshotsSettings();
            Server ??= new SettingsServer();
            // Without forDisplay, Paths and Database keep whatever value they have. If they are
            // null, DataDir and DatabasePassword come out null in CreateCyveTorSettingsFromJson.
            if (!forDisplay)
                return;
            Paths ??= new PathsSettings();
            Database ??= new DatabaseSettings();
        }

        /// <summary>
        /// json itself must not be null. Each null section gives a fixed default: for example, no
        /// Screenshots section yields EnableScreenshots false, while no General section yields
        /// AllowEdit true and no AutomaticVersionCheck yields an upgrade check.
        /// </summary>
        public static CyveTorSettings CreateCyveTorSettingsFromJson(JsonDeploymentFile json) => new CyveTorSettings
        {
            ServerUrl = json.Server?.Url,
            Username = json.Server?.Username,
            Password = json.Server?.Password,
            License = json.Licensing?.License,
            DataDir = json.Paths?.DataDir,
            DatabasePassword = json.Database?.Password,
            AllowEdit = json.General?.AllowEdit ?? true,
            AllowOffTheRecord = json.Tracking?.AllowOffTheRecord ?? true,
            ShowTrayIcon = json.PrivacyAndNotifications?.ShowTrayIcon ?? true,
            EnableScreenshots = json.Screenshots?.EnableScreenshots ?? false,
            Upgrade = new CyveTorSettingsUpgrade { Check = json.AutomaticVersionCheck?.Enabled ?? true }
        };
    }
}
