/*
 * Serves the alerts endpoint of the analytics site. It reads a settings snapshot and returns an
 * empty result when the settings for the requested alert kind are disabled; otherwise it loads
 * per-user active-day statistics for the range and filters them into alert groups. A RangeService
 * built per request decides which days are workdays. Each alert kind compares a per-user
 * threshold, falling back to the global setting, against each day's average start time, end time
 * or active duration, all as whole seconds, and keeps the days that miss it. Groups are sorted by
 * name, except for absent workdays.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Server.Settings;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.DayStartShift;
using Oblatix.CyveTor.Shared.Reporting.ReportQueries.ActiveTime;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Oblatix.CyveTor.Server.Handlers.WebSite.Analytics;

[Route("ui-api/analytics/alerts")]
public class AlertsController : Controller
{
  private readonly RangeServiceProvider _rangeServiceProvider;
  private readonly ActiveDaysReport _activeDaysReport;
  private readonly GlobalAppSettings _globalAppSettings;

  public AlertsController(RangeServiceProvider rangeServiceProvider, ActiveDaysReport activeDaysReport, GlobalAppSettings globalAppSettings)
  {
    _rangeServiceProvider = rangeServiceProvider;
    _activeDaysReport = activeDaysReport;
    _globalAppSettings = globalAppSettings;
  }

  /// <summary>
  /// Gives the length of a day's average active span: the start and end TimeSpans are rounded to
  /// whole seconds and handed to RangeService.GetDuration. A null result counts as 0, which puts
  /// such a day below any positive expected duration.
  /// </summary>
  private int GetActiveDayDuration(GetActiveTimeDay day)
  {
    return RangeService.GetDuration(Convert.ToInt32(day.ActiveAverageStartTime.TotalSeconds), Convert.ToInt32(day.ActiveAverageEndTime.TotalSeconds)) ?? 0;
  }

  [Authorize]
  [HttpGet]
  [Route("")]
  public async Task<object> Get(string from, string to, int? teamId, string[] userIds, AlertType alertType, CancellationToken cancellationToken)
  {
    // A fresh RangeService is built per request and passed down, so every day filter in one
    // request uses the same instance.
    var rangeService = await _rangeServiceProvider.CreateAsync(cancellationToken);
    return await GetTimeAlertsAsync(from, to, teamId, userIds, alertType, rangeService, cancellationToken);
  }

  private async Task<AlertViewModel> GetTimeAlertsAsync(string from, string to, int? teamId, string[] userIds, AlertType alertType, RangeService rangeService, CancellationToken cancellationToken)
  {
    var settingsSnapshot = _globalAppSettings.GetSnapshot();
    var dayStartShift = settingsSnapshot.GetDayStartShift();

    var workTimeRequiredPresenceSettings = settingsSnapshot.GetWorkTimeRequiredPresence();
    var workTimeExpectedWorkHoursSettings = settingsSnapshot.GetWorkTimeExpectedWorkHours();

    // When required presence is disabled, both early-leave and late-arrival alerts are turned off,
    // and the report is not queried at all.
    if (!workTimeRequiredPresenceSettings.Enabled && new[] { AlertType.EarlyLeave, AlertType.LateArrival }.Contains(alertType))
    {
      return AlertViewModel.CreateEmptyAlert(alertType);
    }

    if (!workTimeExpectedWorkHoursSettings.Enabled && alertType == AlertType.LessThanExpectedWorktime)
    {
      return AlertViewModel.CreateEmptyAlert(alertType);
    }

    // The report is queried by user, so each result group stands for one user, and its GroupId is
    // parsed as an int below.
    var result = await _activeDaysReport.GetAsync(from, to, teamId, userIds, ActiveDaysQueryType.ByUser, null, null, cancellationToken);

    var expectedPresenceByUser = CustomWorkTimeSettingsHelper.GetExpectedPresenceByUser(settingsSnapshot);
    var expectedWorkHoursByUser = CustomWorkTimeSettingsHelper.GetExpectedWorkHoursByUser(settingsSnapshot);

    // Any alert type not named in a case, including LessThanExpectedWorktime, falls to the default
    // branch.
    switch (alertType)
    {
      case AlertType.EarlyLeave:
        return GetEarlyLeaveAlerts(result, expectedPresenceByUser, workTimeRequiredPresenceSettings.EndTimeOfDay.EndTimeSpanToSecondsWithDayStartShift(dayStartShift), rangeService);

      case AlertType.LateArrival:
        return GetLateArrivalAlerts(result, expectedPresenceByUser, workTimeRequiredPresenceSettings.StartTimeOfDay.StartTimeSpanToSecondsWithDayStartShift(dayStartShift), rangeService);

      case AlertType.AbsentWorkDays:
        return GetAbsentWorkdaysAlerts(result);

      default:
        return GetLessThanExpectedWorktimeAlerts(result, expectedWorkHoursByUser, workTimeExpectedWorkHoursSettings.Hours.ExpectedWorkHoursToSeconds(), rangeService);
    }
  }

  private AlertViewModel GetEarlyLeaveAlerts(ActiveDaysResult result, System.Collections.Generic.Dictionary<int, Tuple<int, int>> expectedPresenceByUser, int expectedPresenceTo, RangeService rangeService)
  {
    var groups = result.Groups
      .Select(s =>
      {
        // The user's own required end time wins over the global one; int.Parse throws if GroupId
        // is not numeric. Example: a required end of 61200 (17:00) and an average end of 59400
        // (16:30) flags the day with EndTime 59400, while ending exactly at 61200 is not flagged.
        var userRequiredPresenceTo = CustomWorkTimeSettingsHelper.GetRequiredPresenceToForUser(int.Parse(s.GroupId), expectedPresenceByUser) ?? expectedPresenceTo;
        return AlertGroupViewModel.CreateEarlyLeaveAlertGroup(
          s.GroupId,
          s.GroupName,
          userRequiredPresenceTo,
          s.ActiveDays
            .Where(a => rangeService.IsWorkDay(a.Day))
            .Where(a => userRequiredPresenceTo > Convert.ToInt32(a.ActiveAverageEndTime.TotalSeconds))
            .Select(i => AlertGroupItemViewModel.CreateEarlyLeaveAlertItem(i.Day.StartDateTime(), Convert.ToInt32(i.ActiveAverageEndTime.TotalSeconds)))
            .ToArray());
      })
      .OrderBy(by => by.Name)
      .ToArray();

    return AlertViewModel.CreateEarlyLeaveAlert(groups);
  }

  private AlertViewModel GetLateArrivalAlerts(ActiveDaysResult result, System.Collections.Generic.Dictionary<int, Tuple<int, int>> expectedPresenceByUser, int expectedPresenceFrom, RangeService rangeService)
  {
    var groups = result.Groups
      .Select(s =>
      {
        // Late arrival flags a day only when the average start is strictly after the required
        // start, e.g. a required start of 32400 (09:00) and an actual start of 33300 (09:15).
        var userRequiredPresenceFrom = CustomWorkTimeSettingsHelper.GetRequiredPresenceFromForUser(int.Parse(s.GroupId), expectedPresenceByUser) ?? expectedPresenceFrom;
        return AlertGroupViewModel.CreateLateArrivalAlertGroup(
          s.GroupId,
          s.GroupName,
          userRequiredPresenceFrom,
          s.ActiveDays
            .Where(a => rangeService.IsWorkDay(a.Day))
            .Where(a => userRequiredPresenceFrom < Convert.ToInt32(a.ActiveAverageStartTime.TotalSeconds))
            .Select(i => AlertGroupItemViewModel.CreateLateArrivalAlertItem(i.Day.StartDateTime(), Convert.ToInt32(i.ActiveAverageStartTime.TotalSeconds)))
            .ToArray());
      })
      .OrderBy(by => by.Name)
      .ToArray();

    return AlertViewModel.CreateLateArrivalAlert(groups);
  }

  private AlertViewModel GetLessThanExpectedWorktimeAlerts(ActiveDaysResult result, System.Collections.Generic.Dictionary<int, int> expectedWorkHoursByUser, int expectedDuration, RangeService rangeService)
  {
    var groups = result.Groups
      .Select(s =>
      {
        // A user-specific expected duration replaces the global one from
        // ExpectedWorkHoursToSeconds. Days worked for less than that are flagged with the actual
        // duration, e.g. 25200 seconds against 28800.
        var groupExpectedDuration = CustomWorkTimeSettingsHelper.GetExpectedDurationForUser(int.Parse(s.GroupId), expectedWorkHoursByUser) ?? expectedDuration;

        return AlertGroupViewModel.CreateExpectedDurationAlertGroup(
        s.GroupId,
        s.GroupName,
        groupExpectedDuration,
          s.ActiveDays
            .Where(a => rangeService.IsWorkDay(a.Day))
            .Where(a => GetActiveDayDuration(a) < groupExpectedDuration)
            .Select(i => AlertGroupItemViewModel.CreateExpectedDurationAlertItem(i.Day.StartDateTime(), GetActiveDayDuration(i)))
            .ToArray());
      })
      .OrderBy(by => by.Name)
      .ToArray();

    return AlertViewModel.CreateExpectedDurationAlert(groups);
  }

  private AlertViewModel GetAbsentWorkdaysAlerts(ActiveDaysResult result)
  {
    // Absent days come straight from the report: there is no workday filter and no per-user
    // threshold, and groups stay in report order.
    var groups = result.Groups.Select(d => AlertGroupViewModel.CreateAbsentWorkdaysAlertGroup(d.GroupId, d.GroupName, d.AbsentDays.Select(AlertGroupItemViewModel.CreateAbsentWorkdaysAlertItem).ToArray())).ToArray();
    return AlertViewModel.CreateAbsentWorkdaysAlert(groups);
  }
}
