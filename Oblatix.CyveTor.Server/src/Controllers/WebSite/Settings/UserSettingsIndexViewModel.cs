/*
 * Static text labels for the three screen capture modes, which Display attributes name on the user
 * settings page.
 */
namespace Oblatix.CyveTor.Server.Controllers.WebSite.Settings
{
    /// <summary>
    /// Labels that Display attributes name.
    /// </summary>
    public static class UserSettingsIndexViewModel
    {
        public static string ScreenCaptureMode_AllScreens => "All screens";

        public static string ScreenCaptureMode_ActiveScreen => "Active screen";

        public static string ScreenCaptureMode_ActiveWindow => "Active window";
    }
}
