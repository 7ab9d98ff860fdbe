namespace Oblatix.CyveTor.Shared.Screenshots.Settings
{
    /// <summary>
    /// The screenshots.* settings: screenshots.enabled (on unless set) and screenshots.keepDays.
    /// </summary>
    public class ScreenshotsSettings
    {
        public bool Enabled { get; set; } = true;

        public int? KeepDays { get; set; }
    }
}
