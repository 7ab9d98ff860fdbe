namespace Oblatix.CyveTor.Server.Handlers.WebSite.Analytics
{
    /// <summary>
    /// A user of PersonalTimelinesResult; nothing fills it yet, so it has no members.
    /// </summary>
    public class UserDetailsViewModel
    {
    }
}
