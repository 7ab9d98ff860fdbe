namespace Oblatix.CyveTor.Server.Controllers.WebSite.EnvironmentDisplay
{
    /// <summary>
    /// How one environment is shown: Visibility is EnvironmentVisibility.Visible or Hidden.
    /// </summary>
    public class EnvironmentDisplayItem
    {
        public string EnvironmentId { get; set; }

        public string Visibility { get; set; }
    }
}
