/*
 * Turns an untagged-time report into the day view's intervals. It keeps only the entry whose date
 * equals the report's FromDate, adds each interval's start and end seconds to that date's start,
 * and converts both to JSON date-time numbers.
 */
using System.Linq;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.Intervals;
using Oblatix.CyveTor.Shared.Reporting.ReportQueries.UntaggedTime;

namespace Oblatix.CyveTor.Server.Handlers.WebSite.Personal
{
  public class DayViewUntaggedTimeViewModel
  {
    public static DayViewUntaggedTimeViewModel CreateFromResult(UntaggedTimeReportResult result, int shiftDayStart)
    {
      return new DayViewUntaggedTimeViewModel
      {
        DateIntervals = result
          .GetUntaggedActiveIntervalsByDate(shiftDayStart)
          .Where(a => a.Date == result.FromDate.ToDate())
          .SelectMany(a => a.Intervals.Select(c => new Interval<long>(JsonHelper.ToJsonDateTime(a.Date.StartDateTime().AddSeconds(c.Start)), JsonHelper.ToJsonDateTime(a.Date.StartDateTime().AddSeconds(c.End)))))
          .ToArray()
      };
    }

    public Interval<long>[] DateIntervals { get; private set; }
  }
}
