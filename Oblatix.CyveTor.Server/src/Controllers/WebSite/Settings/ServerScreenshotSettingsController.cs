namespace Oblatix.CyveTor.Server.Controllers.WebSite.Settings
{
    /// <summary>
    /// Labels that Display attributes name.
    /// </summary>
    public static class ServerScreenshotSettingsController
    {
        public static string ImageFormat_Png => "PNG";

        public static string ImageFormat_Jpg => "JPEG";

        public static string ImageFormat_Ico => "ICO";
    }
}
