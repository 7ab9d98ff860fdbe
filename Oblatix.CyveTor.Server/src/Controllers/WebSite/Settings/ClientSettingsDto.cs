using System.Linq;
using Newtonsoft.Json;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.UserSettings.Dto.Common;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Settings
{
    /// <summary>
    /// The settings the server forces on its clients. A null value is not forced and drops out of
    /// the JSON; "_override": "forbid" tells clients that users may not change forced values.
    /// </summary>
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class ClientSettingsDto
    {
        public GeneralSettings General { get; set; }

        public TrackingSettings Tracking { get; set; }

        public DatabaseSettings Database { get; set; }

        public ScreenshotsSettings Screenshots { get; set; }

        public PrivacyAndNotificationsSettings PrivacyAndNotifications { get; set; }

        public SettingsServer Server { get; set; }

        public ConnectionSettings Connection { get; set; }

        public LicensingSettings Licensing { get; set; }

        public ScheduledBackupSettings ScheduledBackup { get; set; }

        public DisplaySettings Display { get; set; }

        public TaggingSettings Tagging { get; set; }

        public ExportSettings Export { get; set; }

        public AutomaticVersionCheckSettings AutomaticVersionCheck { get; set; }

        public string _override { get; set; }

        /// <summary>
        /// Nothing forced; clients publish their tags and computer usage to the server.
        /// </summary>
        public static ClientSettingsDto CreateDefault() => new ClientSettingsDto
        {
            Server = new SettingsServer
            {
                Timelines = new[]
                {
                    new SettingsServerTimelineDto { Home = "server", SchemaName = "CyveTor/Tags" },
                    new SettingsServerTimelineDto { SchemaName = "CyveTor/ComputerUsage" }
                },
                PublishScreenshots = false
            }
        };

        /// <summary>
        /// Stored content may hold sections without any value; they read as not set.
        /// </summary>
        public void Sanitize(bool removeEmptyParents) => RemoveNullProperties(removeEmptyParents);

        /// <summary>
        /// Null values drop out when serialized; this also drops the sections (and sections of
        /// sections) left without any value, unless removeEmptyParents is false.
        /// </summary>
        public void RemoveNullProperties(bool removeEmptyParents = true) => Prune(this, removeEmptyParents);

        private static bool Prune(object value, bool removeEmptyParents)
        {
            var empty = true;
            foreach (var property in value.GetType().GetProperties().Where(i => i.CanWrite))
            {
                var child = property.GetValue(value);
                var type = property.PropertyType;
                if (child != null && type.IsClass && type != typeof(string) && !type.IsArray && Prune(child, removeEmptyParents) && removeEmptyParents)
                {
                    property.SetValue(value, null);
                    child = null;
                }
                empty &= child == null;
            }
            return empty;
        }
    }
}
