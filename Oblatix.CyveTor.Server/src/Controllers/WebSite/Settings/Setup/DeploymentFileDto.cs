using System;
using Newtonsoft.Json;
using Oblatix.CyveTor.Shared.AppSettings;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Settings.Setup
{
    /// <summary>
    /// The deployment file (CyveTorTrackerSettings.json) that installs clients: where they keep
    /// their data and the server they publish to.
    /// </summary>
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class DeploymentFileDto
    {
        public PathsSettings Paths { get; set; }

        public SettingsServer Server { get; set; }

        /// <summary>
        /// Throws when the server URL is not an absolute http(s) URL; with fillMissing the
        /// missing sections are created, for the setup page to fill in.
        /// </summary>
        public void AssertValid(bool fillMissing = false)
        {
            if (Server?.Url != null && !(Uri.TryCreate(Server.Url, UriKind.Absolute, out var url) && url.Scheme.StartsWith("http")))
                throw new InvalidOperationException($"Invalid server URL: {Server.Url}");
            if (!fillMissing)
                return;
            Paths ??= new PathsSettings();
            Server ??= new SettingsServer();
        }
    }
}
