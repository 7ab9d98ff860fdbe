/*
 * Names the two visibility values, "visible" and "hidden", as shared strings.
 */
namespace Oblatix.CyveTor.Server.Controllers.WebSite.EnvironmentDisplay
{
    public static class EnvironmentVisibility
    {
        public static string Visible = "visible";
        public static string Hidden = "hidden";
    }
}
