using System;

namespace Oblatix.CyveTor.Shared
{
    /// <summary>
    /// Times of day on a day that starts dayStartShift hours after midnight: earlier times belong
    /// to the day before and come out 24 hours later.
    /// </summary>
    public static class ShiftedTimeExtensions
    {
        /// <summary>
        /// With shift 4, 02:00 gives 26:00 and 04:00 stays 04:00.
        /// </summary>
        public static TimeSpan AsShiftedStartTime(this TimeSpan timeOfDay, int dayStartShift) =>
            timeOfDay < TimeSpan.FromHours(dayStartShift) ? timeOfDay + TimeSpan.FromDays(1) : timeOfDay;

        /// <summary>
        /// An end at the day start closes the day: with shift 0, 00:00 gives 24:00.
        /// </summary>
        public static TimeSpan AsShiftedEndTime(this TimeSpan timeOfDay, int dayStartShift) =>
            timeOfDay <= TimeSpan.FromHours(dayStartShift) ? timeOfDay + TimeSpan.FromDays(1) : timeOfDay;
    }
}
