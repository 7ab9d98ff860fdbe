namespace Oblatix.CyveTor.Server.Handlers.WebSite.Analytics
{
    /// <summary>
    /// One activity of TimelineDetailsViewModel; nothing fills it yet, so it has no members.
    /// </summary>
    public class TimelineDetailsActivityViewModel
    {
    }
}
