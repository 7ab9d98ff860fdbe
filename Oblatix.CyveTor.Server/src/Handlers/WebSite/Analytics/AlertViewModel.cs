/*
 * Shapes attendance alerts for the analytics site as three nested layers: an AlertViewModel holds
 * one AlertType and its groups, each AlertGroupViewModel holds one group's name, threshold and
 * alert items, and each AlertGroupItemViewModel holds one flagged day. Every layer offers one
 * factory per alert kind that sets only the fields that kind uses and leaves the rest null. A
 * reader can therefore tell the kinds apart by which nullable values are filled.
 */
using System;

namespace Oblatix.CyveTor.Server.Handlers.WebSite.Analytics;

/// <summary>
/// One flagged day; in AlertsController the StartTime, EndTime and Duration values are whole
/// seconds rounded from report TimeSpans.
/// </summary>
public class AlertGroupItemViewModel
{
  public AlertGroupItemViewModel(DateTime date, int? startTime, int? endTime, int? duration)
  {
    this.Date = date;
    this.StartTime = startTime;
    this.EndTime = endTime;
    this.Duration = duration;
  }

  /// <summary>
  /// An early leave item carries only the observed end time, a late arrival item only the start
  /// time, an expected duration item only the worked duration, and an absent workday item just the
  /// date.
  /// </summary>
  public static AlertGroupItemViewModel CreateEarlyLeaveAlertItem(DateTime date, int endTime)
  {
    return new AlertGroupItemViewModel(date, null, endTime, null);
  }

  public static AlertGroupItemViewModel CreateLateArrivalAlertItem(DateTime date, int startTime)
  {
    return new AlertGroupItemViewModel(date, startTime, null, null);
  }

  public static AlertGroupItemViewModel CreateExpectedDurationAlertItem(DateTime date, int duration)
  {
    return new AlertGroupItemViewModel(date, null, null, duration);
  }

  public static AlertGroupItemViewModel CreateAbsentWorkdaysAlertItem(DateTime date)
  {
    return new AlertGroupItemViewModel(date, null, null, null);
  }

  public DateTime Date { get; set; }

  public int? StartTime { get; set; }

  public int? EndTime { get; set; }

  public int? Duration { get; set; }
}

/// <summary>
/// A per-group alert list plus the threshold its items were judged against, so the client can show
/// both side by side.
/// </summary>
public class AlertGroupViewModel
{
  public AlertGroupViewModel(string groupId, string name, AlertGroupItemViewModel[] alerts, int? expectedDuration, int? requiredPresenceFromInSeconds, int? requiredPresenceToInSeconds)
  {
    this.GroupId = groupId;
    this.Name = name;
    this.Alerts = alerts;
    this.ExpectedDuration = expectedDuration;
    this.RequiredPresenceFromInSeconds = requiredPresenceFromInSeconds;
    this.RequiredPresenceToInSeconds = requiredPresenceToInSeconds;
  }

  /// <summary>
  /// Each group factory fills exactly one threshold matching its alert kind; the absent-workdays
  /// group has none.
  /// </summary>
  public static AlertGroupViewModel CreateEarlyLeaveAlertGroup(string groupId, string name, int requiredPresenceToInSeconds, AlertGroupItemViewModel[] alerts)
  {
    return new AlertGroupViewModel(groupId, name, alerts, null, null, requiredPresenceToInSeconds);
  }

  public static AlertGroupViewModel CreateLateArrivalAlertGroup(string groupId, string name, int requiredPresenceFromInSeconds, AlertGroupItemViewModel[] alerts)
  {
    return new AlertGroupViewModel(groupId, name, alerts, null, requiredPresenceFromInSeconds, null);
  }

  public static AlertGroupViewModel CreateExpectedDurationAlertGroup(string groupId, string name, int expectedDuration, AlertGroupItemViewModel[] alerts)
  {
    return new AlertGroupViewModel(groupId, name, alerts, expectedDuration, null, null);
  }

  public static AlertGroupViewModel CreateAbsentWorkdaysAlertGroup(string groupId, string name, AlertGroupItemViewModel[] alerts)
  {
    return new AlertGroupViewModel(groupId, name, alerts, null, null, null);
  }

  public string GroupId { get; set; }

  public string Name { get; set; }

  public AlertGroupItemViewModel[] Alerts { get; set; }

  public int? ExpectedDuration { get; set; }

  public int? RequiredPresenceFromInSeconds { get; set; }

  public int? RequiredPresenceToInSeconds { get; set; }
}

/// <summary>
/// The alerts of one alert type, a group per user.
/// </summary>
public class AlertViewModel
{
  public AlertViewModel(AlertType alertType, AlertGroupViewModel[] groups)
  {
    this.AlertType = alertType;
    this.Groups = groups;
  }

  /// <summary>
  /// Used when the relevant work-time setting is disabled: the alert type is kept, but Groups is a
  /// zero-length array, not null.
  /// </summary>
  public static AlertViewModel CreateEmptyAlert(AlertType alertType) => new AlertViewModel(alertType, new AlertGroupViewModel[0]);

  public static AlertViewModel CreateEarlyLeaveAlert(AlertGroupViewModel[] groups) => new AlertViewModel(AlertType.EarlyLeave, groups);

  public static AlertViewModel CreateLateArrivalAlert(AlertGroupViewModel[] groups) => new AlertViewModel(AlertType.LateArrival, groups);

  /// <summary>
  /// Expected-duration alerts are tagged LessThanExpectedWorktime, the same value the controller's
  /// default branch serves.
  /// </summary>
  public static AlertViewModel CreateExpectedDurationAlert(AlertGroupViewModel[] groups) => new AlertViewModel(AlertType.LessThanExpectedWorktime, groups);

  public static AlertViewModel CreateAbsentWorkdaysAlert(AlertGroupViewModel[] groups) => new AlertViewModel(AlertType.AbsentWorkDays, groups);

  public AlertType AlertType { get; set; }

  public AlertGroupViewModel[] Groups { get; set; }
}
