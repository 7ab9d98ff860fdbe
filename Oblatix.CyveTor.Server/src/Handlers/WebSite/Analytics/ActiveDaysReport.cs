using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CyveTor.Server.Migrator.Migration.Target.Schemas;
using Oblatix.CyveTor.Server.Settings;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.DayStartShift;
using Oblatix.CyveTor.Shared.Reporting;
using Oblatix.CyveTor.Shared.Reporting.ReportQueries.ActiveTime;
using Oblatix.CyveTor.Shared.Teams;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Handlers.WebSite.Analytics;

/// <summary>
/// Active days by user from the timelines users own: the activities of ComputerUsage timelines in
/// the "Active" state, of tag timelines, or of both, as the active time source says. A day runs
/// from the day start shift (hours) to the same hour the next day.
/// </summary>
public class ActiveDaysReport
{
  private const string ActiveStateKey = "Active";
  private static readonly string[] DateFormats = { "M-d-yyyy", "yyyy-MM-dd" };

  private readonly ReportService _reportService;
  private readonly RangeServiceProvider _rangeServiceProvider;
  private readonly IUserDatabase _userDatabase;
  private readonly TeamDatabase _teamDatabase;
  private readonly GlobalAppSettings _globalAppSettings;

  public ActiveDaysReport(ReportService reportService, RangeServiceProvider rangeServiceProvider, IUserDatabase userDatabase, TeamDatabase teamDatabase, GlobalAppSettings globalAppSettings)
  {
    _reportService = reportService;
    _rangeServiceProvider = rangeServiceProvider;
    _userDatabase = userDatabase;
    _teamDatabase = teamDatabase;
    _globalAppSettings = globalAppSettings;
  }

  /// <summary>
  /// From and to are days (M-d-yyyy or yyyy-MM-dd), both included; the groups are the owners of
  /// the timelines read, limited to the team's members and the given user ids. Absent days are the
  /// work days up to today without activity. Grouping is by user (ActiveDaysQueryType.ByUser).
  /// </summary>
  public async Task<ActiveDaysResult> GetAsync(string from, string to, int? teamId, string[] userIds, int queryType, ActiveTimeSource? activeTimeSource, int? dayStartShift,
    CancellationToken cancellationToken)
  {
    var snapshot = _globalAppSettings.GetSnapshot();
    var source = activeTimeSource ?? snapshot.GetWorkTimeActiveTime().Source;
    var shift = TimeSpan.FromHours(dayStartShift ?? snapshot.GetDayStartShift());
    var fromDate = ParseDate(from);
    var toDate = ParseDate(to);
    var rangeService = await _rangeServiceProvider.CreateAsync(cancellationToken).ConfigureAwait(false);
    var teamUserIds = teamId == null ? null : (await _teamDatabase.GetAsync(teamId.Value, cancellationToken).ConfigureAwait(false))?.Members.Select(a => a.UserId).ToArray() ?? new int[0];

    var timelines = await _reportService.GetTimelinesAsync(a =>
        (source != ActiveTimeSource.Tag && a.Schema.Type.Name == TimelineTypeNames.ComputerUsage || source != ActiveTimeSource.ComputerUsage && a.Schema.Type.Name == TimelineTypeNames.Tags)
        && (teamUserIds == null || teamUserIds.Contains(a.OwnerId))
        && (userIds == null || userIds.Length == 0 || userIds.Contains(a.OwnerId.ToString(CultureInfo.InvariantCulture))),
      cancellationToken).ConfigureAwait(false);
    var users = (await _userDatabase.GetAllUsersAsync(cancellationToken).ConfigureAwait(false)).ToDictionary(a => a.UserId);

    var groups = timelines
      .Where(a => users.ContainsKey(a.Timeline.OwnerId) && !users[a.Timeline.OwnerId].MarkedAsDeleted)
      .GroupBy(a => a.Timeline.OwnerId)
      .Select(user =>
      {
        // Per timeline and day the first start and last end; the day's times are their averages.
        // The day's periods of all timelines, merged, give its active time and interruptions.
        var activeDays = user
          .SelectMany(t => GetActiveIntervals(t).SelectMany(a => SplitByDay(a.Item1, a.Item2, shift))
            .Where(a => a.Day >= fromDate && a.Day <= toDate)
            .Select(a => (Timeline: t, a.Day, a.Start, a.End)))
          .GroupBy(a => a.Day)
          .OrderBy(a => a.Key)
          .Select(d =>
          {
            var byTimeline = d.GroupBy(a => a.Timeline).Select(t => (Start: t.Min(a => a.Start), End: t.Max(a => a.End))).ToArray();
            var merged = Merge(d.Select(a => (a.Start, a.End)));
            return new GetActiveTimeDay(d.Key, TimeSpan.FromTicks((long)byTimeline.Average(a => a.Start.Ticks)), TimeSpan.FromTicks((long)byTimeline.Average(a => a.End.Ticks)),
              TimeSpan.FromTicks(merged.Sum(a => (a.End - a.Start).Ticks)), merged.Count - 1);
          })
          .ToArray();
        var absentDays = Enumerable.Range(0, Math.Max(0, (toDate.StartDateTime() - fromDate.StartDateTime()).Days + 1))
          .Select(fromDate.AddDays)
          .Where(a => a <= Date.Today && rangeService.IsWorkDay(a) && activeDays.All(d => d.Day != a))
          .Select(a => a.StartDateTime())
          .ToArray();
        var serverUser = users[user.Key];
        return new ActiveDaysGroup(user.Key.ToString(CultureInfo.InvariantCulture), serverUser.DisplayName ?? serverUser.Username, activeDays, absentDays);
      })
      .ToArray();
    return new ActiveDaysResult(groups);
  }

  private static Date ParseDate(string value) =>
    new Date(DateTime.ParseExact(value, DateFormats, CultureInfo.InvariantCulture, DateTimeStyles.None));

  private static IEnumerable<Tuple<DateTime, DateTime>> GetActiveIntervals(ReportTimeline timeline)
  {
    var isComputerUsage = timeline.Timeline.Schema.Type.Name == TimelineTypeNames.ComputerUsage;
    return timeline.Get("activity")
      .Where(a => !isComputerUsage || IsActiveState(timeline, a.Get<int?>("groupListId")))
      .Select(a => Tuple.Create(a.Get<DateTime>("startTime"), a.Get<DateTime>("endTime")))
      .Where(a => a.Item2 > a.Item1);
  }

  private static bool IsActiveState(ReportTimeline timeline, int? groupListId) =>
    groupListId != null && (timeline.Get("groupList", groupListId.Value)?.Get<int[]>("groupIds") ?? new int[0])
      .Any(a => string.Equals(timeline.Get("group", a)?.Get<string>("key"), ActiveStateKey, StringComparison.OrdinalIgnoreCase));

  /// <summary>
  /// The periods joined where they overlap or touch, in order.
  /// </summary>
  private static List<(TimeSpan Start, TimeSpan End)> Merge(IEnumerable<(TimeSpan Start, TimeSpan End)> periods)
  {
    var merged = new List<(TimeSpan Start, TimeSpan End)>();
    foreach (var period in periods.OrderBy(a => a.Start))
    {
      if (merged.Count > 0 && period.Start <= merged[^1].End)
        merged[^1] = (merged[^1].Start, period.End > merged[^1].End ? period.End : merged[^1].End);
      else
        merged.Add(period);
    }
    return merged;
  }

  /// <summary>
  /// The parts of an interval on each day, as times from the day's midnight.
  /// </summary>
  private static IEnumerable<(Date Day, TimeSpan Start, TimeSpan End)> SplitByDay(DateTime start, DateTime end, TimeSpan shift)
  {
    for (var day = new Date(start - shift); day.StartDateTime() + shift < end; day = day.AddDays(1))
    {
      var dayStart = day.StartDateTime() + shift;
      var dayEnd = dayStart.AddDays(1);
      if (start < dayEnd)
        yield return (day, (start > dayStart ? start : dayStart) - day.StartDateTime(), (end < dayEnd ? end : dayEnd) - day.StartDateTime());
    }
  }
}
