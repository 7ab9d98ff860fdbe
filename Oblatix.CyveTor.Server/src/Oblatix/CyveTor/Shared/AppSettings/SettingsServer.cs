using Newtonsoft.Json;
using Oblatix.CyveTor.Shared.UserSettings.Dto.Common;
using ApproveServerTagsType = Oblatix.CyveTor.Server.Controllers.WebSite.Settings.Obsolete.ApproveServerTagsType;

namespace Oblatix.CyveTor.Shared.AppSettings
{
    /// <summary>
    /// The server that clients publish to, as client settings and deployment files name it. The
    /// "_override" markers ("allow") let users change the timelines and screenshot publishing.
    /// </summary>
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class SettingsServer
    {
        public string Url { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }

        public string AccessToken { get; set; }

        public SettingsServerTimelineDto[] Timelines { get; set; }

        public bool? PublishScreenshots { get; set; }

        public int? SyncInterval { get; set; }

        public ApproveServerTagsType? ApproveTagsType { get; set; }

        public string _overrideTimelines { get; set; }

        public string _overridePublishScreenshots { get; set; }

        /// <summary>
        /// The setup page's option ("none", "warn", "strict", any case); null for another value.
        /// </summary>
        public static ApproveServerTagsType? ApprovedTagTypeMapper(string option) =>
            System.Enum.TryParse<ApproveServerTagsType>(option, true, out var value) ? value : null;
    }
}
