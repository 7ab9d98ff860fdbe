namespace Oblatix.CyveTor.Shared.UserSettings.Dto
{
    public class CyveTorSettingsUpgrade
    {
        /// <summary>
        /// Whether the client looks for new versions.
        /// </summary>
        public bool Check { get; set; }
    }
}
