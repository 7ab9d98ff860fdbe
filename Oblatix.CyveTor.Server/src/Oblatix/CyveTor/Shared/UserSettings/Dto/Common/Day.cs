namespace Oblatix.CyveTor.Shared.UserSettings.Dto.Common
{
    /// <summary>
    /// The tracked ranges of one weekday, 0 being Sunday.
    /// </summary>
    public class Day
    {
        public int DayOfWeek { get; }

        public TrackingEnabledDto[] Enabled { get; }

        public Day(int dayOfWeek, TrackingEnabledDto[] enabled)
        {
            DayOfWeek = dayOfWeek;
            Enabled = enabled;
        }
    }
}
