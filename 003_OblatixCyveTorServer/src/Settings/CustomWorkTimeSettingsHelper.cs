using System;
using System.Collections.Generic;
using System.Linq;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.DayStartShift;

namespace Oblatix.CyveTor.Server.Settings
{
    /// <summary>
    /// Per-user work times from "workTime.custom": presence as seconds from the shifted day start,
    /// expected work as seconds.
    /// </summary>
    public static class CustomWorkTimeSettingsHelper
    {
        public static Dictionary<int, Tuple<int, int>> GetExpectedPresenceByUser(IGlobalAppSettingsSnapshot snapshot)
        {
            var shift = snapshot.GetDayStartShift();
            return snapshot.GetWorkTimeCustomWorkTime()
                .Where(a => a.RequiredPresence?.StartTimeOfDay != null && a.RequiredPresence.EndTimeOfDay != null)
                .ToDictionary(a => a.OwnerId, a => Tuple.Create(a.RequiredPresence.StartTimeOfDay.Value.StartTimeSpanToSecondsWithDayStartShift(shift), a.RequiredPresence.EndTimeOfDay.Value.EndTimeSpanToSecondsWithDayStartShift(shift)));
        }

        public static Dictionary<int, int> GetExpectedWorkHoursByUser(IGlobalAppSettingsSnapshot snapshot) =>
            snapshot.GetWorkTimeCustomWorkTime()
                .Where(a => a.ExpectedWorkHours?.Hours != null)
                .ToDictionary(a => a.OwnerId, a => a.ExpectedWorkHours.Hours.Value.ExpectedWorkHoursToSeconds());
    }
}
