namespace Oblatix.CyveTor.Shared.AppSettings
{
    /// <summary>
    /// How durations are shown: "1:30:00", "1.5" hours, or "1:30".
    /// </summary>
    public enum TimeSpanFormat
    {
        ColonHourMinuteSecond,
        Hour,
        Threetwo
    }
}
