/*
 * Static text labels for the three approve-server-tags choices, which Display attributes name on
 * the obsolete general settings page.
 */
namespace Oblatix.CyveTor.Server.Controllers.WebSite.Settings.Obsolete
{
    /// <summary>
    /// Labels that Display attributes name.
    /// </summary>
    public static class ServerGeneralSettingsIndexViewModel
    {
        public static string ApproveServerTagsType_None => "Load without approval";

        public static string ApproveServerTagsType_Warn => "Warn about tags not on the server";

        public static string ApproveServerTagsType_Strict => "Only tags on the server";
    }
}
