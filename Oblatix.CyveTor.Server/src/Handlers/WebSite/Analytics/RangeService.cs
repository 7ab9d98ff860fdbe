using System;
using System.Collections.Generic;
using System.Linq;
using Oblatix.CyveTor.Shared;

namespace Oblatix.CyveTor.Server.Handlers.WebSite.Analytics;

/// <summary>
/// Work days: the first five days of the week that starts on the first day of the week setting
/// (Monday gives Saturday and Sunday as the weekend, Sunday gives Friday and Saturday), less the
/// work-free dates the server keeps.
/// </summary>
public class RangeService
{
  private readonly DayOfWeek _firstDayOfWeek;
  private readonly HashSet<DateTime> _workFreeDates;

  public RangeService(DayOfWeek firstDayOfWeek, IEnumerable<DateTime> workFreeDates)
  {
    _firstDayOfWeek = firstDayOfWeek;
    _workFreeDates = new HashSet<DateTime>(workFreeDates.Select(a => a.Date));
  }

  public bool IsWorkDay(Date day) => ((int)day.DayOfWeek - (int)_firstDayOfWeek + 7) % 7 < 5 && !IsWorkFreeDay(day.StartDateTime());

  /// <summary>
  /// Whether the day is one of the work-free dates; weekends are not listed there.
  /// </summary>
  public bool IsWorkFreeDay(DateTime dateTime) => _workFreeDates.Contains(dateTime.Date);

  /// <summary>
  /// Seconds from start to end; null when the end is before the start.
  /// </summary>
  public static int? GetDuration(int start, int end) => end >= start ? end - start : null;
}
