/*
 * Computes dashboard figures from an ActiveDaysResult. CreateFromResult flattens every group's
 * active days into (group, day, start, end) rows of seconds from the day's midnight. From these
 * rows it counts worked and absent work days, sums and averages times, and, when expected hours
 * are given, works out required time and overtime. CountAlerts turns the under-time, late and
 * early rows into per-user day counts, and the top persons are picked from the same rows grouped
 * by name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Oblatix.CyveTor.Server.Settings;
using Oblatix.CyveTor.Server.Tools;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.Reporting.ReportQueries.ActiveTime;

namespace Oblatix.CyveTor.Server.Handlers.WebSite.Analytics
{
    /// <summary>
    /// Value is in seconds: a total for MostOnTheJob and LeastAway, or an average time from
    /// midnight for EarliestPerson and LatestToGoHome.
    /// </summary>
    public record DashboardPerson(string Name, long Value);

    /// <summary>
    /// The figures of a period over all users: attendance on work days, work time against the
    /// expected hours, alert days, averages of a workday (seconds from midnight or durations) and
    /// top achievers. A day's away time is its span, start to end, less its active time.
    /// </summary>
    public class DashboardViewModel
    {
        public int NoOfAllUsers { get; private set; }
        public Date[] WorkTotalDays { get; private set; }
        public Date[] WeekendDays { get; private set; }
        public Date[] WorkFreeDays { get; private set; }
        /// <summary>
        /// Stays null when there are no worked or absent work days.
        /// </summary>
        public double? PercentWorkdaysWorked { get; private set; }
        public int? NoOfWorkDaysWorked { get; private set; }
        public int? NoOfWorkDaysNotWorked { get; private set; }
        /// <summary>
        /// Sums start-to-end spans over every active day, including non-work days.
        /// </summary>
        public long? ActualWorkTime { get; private set; }
        /// <summary>
        /// RequiredWorkTime, Overtime and PercentHoursWorked stay null unless expectedHours is
        /// given.
        /// </summary>
        public long? RequiredWorkTime { get; private set; }
        public long? Overtime { get; private set; }
        public double? PercentHoursWorked { get; private set; }
        public int? NoOfWorkedLessThanRequiredTimeDays { get; private set; }
        public int? NoOfWorkedLessThanRequiredTimeUsers { get; private set; }
        public UserNoOfDays[] WorkedLessThanRequiredTimeDaysByUsers { get; private set; }
        public int? NoOfLateArrivalDays { get; private set; }
        public int? NoOfLateArrivalUsers { get; private set; }
        public UserNoOfDays[] LateArrivalDaysByUsers { get; private set; }
        public int? NoOfEarlyLeaveDays { get; private set; }
        public int? NoOfEarlyLeaveUsers { get; private set; }
        public UserNoOfDays[] EarlyLeaveDaysByUsers { get; private set; }
        /// <summary>
        /// These averages stay null when no group has an active day.
        /// </summary>
        public long? AvgStartTime { get; private set; }
        public long? AvgEndTime { get; private set; }
        public long? AvgDuration { get; private set; }
        public long? AvgActive { get; private set; }
        public long? AvgAway { get; private set; }
        public double? AvgNoOfInteruptions { get; private set; }
        public DashboardPerson MostOnTheJob { get; private set; }
        public DashboardPerson LeastAway { get; private set; }
        public DashboardPerson EarliestPerson { get; private set; }
        public DashboardPerson LatestToGoHome { get; private set; }

        /// <summary>
        /// Per-user presence (from, to) and expected seconds win over the general ones; without
        /// expected hours the expected and overtime figures stay empty. The day-start shift,
        /// first day of week and active time source are already applied in the result.
        /// </summary>
        public static DashboardViewModel CreateFromResult(ActiveDaysResult result, double? expectedHours, DayOfWeek firstDayOfWeek, int presenceFrom, int presenceTo, int dayStartShift,
            ActiveTimeSource activeTimeSource, RangeService rangeService, Dictionary<int, Tuple<int, int>> presenceByUser, Dictionary<int, int> expectedSecondsByUser)
        {
            // Every day that appears as active or absent in any group, once. The work, work-free
            // and weekend lists are split from it, with weekend meaning neither a work day nor a
            // work-free day.
            var days = result.Groups.SelectMany(a => a.ActiveDays.Select(d => d.Day).Concat(a.AbsentDays.Select(d => new Date(d)))).Distinct().ToArray();
            // Start and End are the day's averaged first start and last end as whole seconds;
            // 08:30 gives 30600.
            var all = result.Groups.SelectMany(g => g.ActiveDays.Select(d => (Group: g, Day: d, Start: (long) d.ActiveAverageStartTime.TotalSeconds, End: (long) d.ActiveAverageEndTime.TotalSeconds))).ToArray();
            // Only work-day rows count as worked and can raise alerts; all rows feed the totals
            // and averages.
            var work = all.Where(a => rangeService.IsWorkDay(a.Day.Day)).ToArray();
            var worked = work.Length;
            var absent = result.Groups.Sum(a => a.AbsentDays.Length);
            // For example, 18 worked rows and 2 absent days give PercentWorkdaysWorked 90.
            var model = new DashboardViewModel
            {
                NoOfAllUsers = result.Groups.Length,
                WorkTotalDays = days.Where(rangeService.IsWorkDay).ToArray(),
                WorkFreeDays = days.Where(a => rangeService.IsWorkFreeDay(a.StartDateTime())).ToArray(),
                WeekendDays = days.Where(a => !rangeService.IsWorkDay(a) && !rangeService.IsWorkFreeDay(a.StartDateTime())).ToArray(),
                PercentWorkdaysWorked = worked + absent == 0 ? null : worked * 100.0 / (worked + absent),
                NoOfWorkDaysWorked = worked,
                NoOfWorkDaysNotWorked = absent,
                ActualWorkTime = all.Sum(a => a.End - a.Start),
                AvgStartTime = all.Length == 0 ? null : (long) all.Average(a => a.Start),
                AvgEndTime = all.Length == 0 ? null : (long) all.Average(a => a.End),
                AvgDuration = all.Length == 0 ? null : (long) all.Average(a => a.End - a.Start),
                AvgActive = all.Length == 0 ? null : (long) all.Average(a => a.Day.ActiveTime.TotalSeconds),
                AvgAway = all.Length == 0 ? null : (long) all.Average(a => a.End - a.Start - a.Day.ActiveTime.TotalSeconds),
                AvgNoOfInteruptions = all.Length == 0 ? null : all.Average(a => a.Day.Interruptions)
            };
            // A per-user entry wins; otherwise expectedHours is converted, so 8 gives 28800. With
            // neither, the value is 0, and a span is never below 0, so that user raises no
            // under-time alerts.
            int ExpectedSeconds(ActiveDaysGroup g) => expectedSecondsByUser.TryGetValue(int.Parse(g.GroupId), out var s) ? s : (int) TimeSpan.FromHours(expectedHours ?? 0).TotalSeconds;
            // Seconds from midnight. A work day whose start is after the first value counts as a
            // late arrival, and one whose end is before the second counts as an early leave.
            Tuple<int, int> Presence(ActiveDaysGroup g) => presenceByUser.TryGetValue(int.Parse(g.GroupId), out var p) ? p : Tuple.Create(presenceFrom, presenceTo);
            if (expectedHours != null)
            {
                // Expected seconds times that user's worked work days plus absent days. For
                // example, 28800 × (18 + 2) gives 576000.
                model.RequiredWorkTime = result.Groups.Sum(g => (long) ExpectedSeconds(g) * (g.ActiveDays.Count(d => rangeService.IsWorkDay(d.Day)) + g.AbsentDays.Length));
                // The result is negative when a user worked less than required. Actual time
                // includes non-work days, while required time counts only work days.
                model.Overtime = model.ActualWorkTime - model.RequiredWorkTime;
                // Stays null when no time is required, which avoids dividing by zero.
                model.PercentHoursWorked = model.RequiredWorkTime == 0 ? null : model.ActualWorkTime * 100.0 / model.RequiredWorkTime;
            }
            (model.NoOfWorkedLessThanRequiredTimeDays, model.NoOfWorkedLessThanRequiredTimeUsers, model.WorkedLessThanRequiredTimeDaysByUsers) = CountAlerts(work.Where(a => a.End - a.Start < ExpectedSeconds(a.Group)));
            (model.NoOfLateArrivalDays, model.NoOfLateArrivalUsers, model.LateArrivalDaysByUsers) = CountAlerts(work.Where(a => a.Start > Presence(a.Group).Item1));
            (model.NoOfEarlyLeaveDays, model.NoOfEarlyLeaveUsers, model.EarlyLeaveDaysByUsers) = CountAlerts(work.Where(a => a.End < Presence(a.Group).Item2));
            // Rows are grouped by display name, so users sharing a name are counted together.
            var byUser = all.GroupBy(a => a.Group.GroupName).ToArray();
            // Each of these picks is null when there are no active days.
            model.MostOnTheJob = byUser.Select(a => new DashboardPerson(a.Key, a.Sum(d => d.End - d.Start))).OrderByDescending(a => a.Value).FirstOrDefault();
            // The smallest total of span less active time wins.
            model.LeastAway = byUser.Select(a => new DashboardPerson(a.Key, (long) a.Sum(d => d.End - d.Start - d.Day.ActiveTime.TotalSeconds))).OrderBy(a => a.Value).FirstOrDefault();
            model.EarliestPerson = byUser.Select(a => new DashboardPerson(a.Key, (long) a.Average(d => d.Start))).OrderBy(a => a.Value).FirstOrDefault();
            model.LatestToGoHome = byUser.Select(a => new DashboardPerson(a.Key, (long) a.Average(d => d.End))).OrderByDescending(a => a.Value).FirstOrDefault();
            return model;
        }

        /// <summary>
        /// Returns total alert days, the number of users with any, and per-user counts. When
        /// nothing qualifies, it gives (0, 0, empty) rather than null.
        /// </summary>
        private static (int?, int?, UserNoOfDays[]) CountAlerts(IEnumerable<(ActiveDaysGroup Group, GetActiveTimeDay Day, long Start, long End)> days)
        {
            var byUser = days.GroupBy(a => a.Group.GroupName).Select(a => new UserNoOfDays { Name = a.Key, NoOfDays = a.Count() }).ToArray();
            return (byUser.Sum(a => a.NoOfDays), byUser.Length, byUser);
        }
    }
}
