/*
 * Reads the "screenshots" settings section and falls back to the defaults (enabled, no keep days)
 * when that gives null.
 */
using Oblatix.CyveTor.Shared.AppSettings;

namespace Oblatix.CyveTor.Shared.Screenshots.Settings
{
    public static class ScreenshotsSettingsExtensions
    {
        public static ScreenshotsSettings GetScreenshotsSettings(this IGlobalAppSettingsSnapshot snapshot) =>
            snapshot.Get<ScreenshotsSettings>("screenshots") ?? new ScreenshotsSettings();
    }
}
