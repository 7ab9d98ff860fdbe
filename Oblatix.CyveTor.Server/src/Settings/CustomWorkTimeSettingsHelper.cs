using System;
using System.Collections.Generic;
using System.Linq;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.DayStartShift;

namespace Oblatix.CyveTor.Server.Settings
{
    /// <summary>
    /// Per-user work times from "workTime.custom": presence as seconds from the shifted day start,
    /// expected work as seconds. A part the user's entry leaves null takes the server's value; a
    /// user whose required presence is switched off gets a presence no day falls outside of, one
    /// whose expected hours are switched off expects none.
    /// </summary>
    public static class CustomWorkTimeSettingsHelper
    {
        public static Dictionary<int, Tuple<int, int>> GetExpectedPresenceByUser(IGlobalAppSettingsSnapshot snapshot)
        {
            var shift = snapshot.GetDayStartShift();
            var requiredPresence = snapshot.GetWorkTimeRequiredPresence();
            return snapshot.GetWorkTimeCustomWorkTime()
                .Where(a => a.RequiredPresence != null)
                .ToDictionary(a => a.OwnerId, a => a.RequiredPresence.Enabled == false
                    ? Tuple.Create(int.MaxValue, 0)
                    : Tuple.Create(
                        (a.RequiredPresence.StartTimeOfDay ?? requiredPresence.StartTimeOfDay).StartTimeSpanToSecondsWithDayStartShift(shift),
                        (a.RequiredPresence.EndTimeOfDay ?? requiredPresence.EndTimeOfDay).EndTimeSpanToSecondsWithDayStartShift(shift)));
        }

        public static Dictionary<int, int> GetExpectedWorkHoursByUser(IGlobalAppSettingsSnapshot snapshot)
        {
            var expectedWorkHours = snapshot.GetWorkTimeExpectedWorkHours();
            return snapshot.GetWorkTimeCustomWorkTime()
                .Where(a => a.ExpectedWorkHours != null)
                .ToDictionary(a => a.OwnerId, a => a.ExpectedWorkHours.Enabled == false ? 0 : (a.ExpectedWorkHours.Hours ?? expectedWorkHours.Hours).ExpectedWorkHoursToSeconds());
        }

        public static int? GetRequiredPresenceFromForUser(int userId, Dictionary<int, Tuple<int, int>> expectedPresenceByUser) =>
            expectedPresenceByUser.TryGetValue(userId, out var presence) ? presence.Item1 : null;

        public static int? GetRequiredPresenceToForUser(int userId, Dictionary<int, Tuple<int, int>> expectedPresenceByUser) =>
            expectedPresenceByUser.TryGetValue(userId, out var presence) ? presence.Item2 : null;

        public static int? GetExpectedDurationForUser(int userId, Dictionary<int, int> expectedWorkHoursByUser) =>
            expectedWorkHoursByUser.TryGetValue(userId, out var duration) ? duration : null;
    }
}
