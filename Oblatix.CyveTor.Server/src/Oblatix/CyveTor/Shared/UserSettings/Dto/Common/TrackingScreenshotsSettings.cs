/*
 * How tracking captures screenshots: tooltip display, capture mode, interval, image format,
 * resolution scale, quality, whether DoNotObserveApplicationChange applies, and a process
 * whitelist and blacklist. Unset values stay null and are not written.
 */
using Oblatix.CyveTor.Server.Controllers.WebSite.Settings;
using Newtonsoft.Json;

namespace Oblatix.CyveTor.Shared.UserSettings.Dto.Common
{
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class TrackingScreenshotsSettings
    {
        public bool? TooltipDisplay { get; set; }

        public ScreenCaptureMode? CaptureMode { get; set; }

        public int? Interval { get; set; }

        public ImageFormat? Format { get; set; }

        public int? ResolutionScale { get; set; }

        public int? Quality { get; set; }

        public bool? DoNotObserveApplicationChange { get; set; }

        public string[] ProcessWhitelist { get; set; }

        public string[] ProcessBlacklist { get; set; }
    }
}
