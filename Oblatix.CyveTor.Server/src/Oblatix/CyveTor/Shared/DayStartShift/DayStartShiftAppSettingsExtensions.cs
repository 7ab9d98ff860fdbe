using Oblatix.CyveTor.Shared.AppSettings;

namespace Oblatix.CyveTor.Shared.DayStartShift
{
    public static class DayStartShiftAppSettingsExtensions
    {
        /// <summary>
        /// Hours after midnight at which a day starts, e.g. 4 counts 03:00 to the previous day.
        /// </summary>
        public static int GetDayStartShift(this IGlobalAppSettingsSnapshot snapshot) => snapshot.Get<int>("display.dayStartShift");
    }
}
