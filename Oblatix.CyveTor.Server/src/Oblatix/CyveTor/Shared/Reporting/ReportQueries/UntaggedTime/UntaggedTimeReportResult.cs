/*
 * Holds a report's active and tagged intervals and derives the untagged time from them, day by
 * day. GetUntaggedActiveIntervalsByDate passes each active interval through Subtract, which cuts
 * out the tagged parts, and then through SplitByDay, which cuts at each shifted day boundary. The
 * pieces are then grouped by the day they start in and given as second offsets from that day's
 * midnight.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Oblatix.CyveTor.Shared.Intervals;

namespace Oblatix.CyveTor.Shared.Reporting.ReportQueries.UntaggedTime
{
    /// <summary>
    /// Active time and tagged time from FromDate on; the untagged time is the active time no tag
    /// covers.
    /// </summary>
    public class UntaggedTimeReportResult
    {
        public DateTime FromDate { get; }

        public Interval<DateTime>[] ActiveIntervals { get; }

        public Interval<DateTime>[] TaggedIntervals { get; }

        public UntaggedTimeReportResult(DateTime fromDate, Interval<DateTime>[] activeIntervals, Interval<DateTime>[] taggedIntervals)
        {
            FromDate = fromDate;
            ActiveIntervals = activeIntervals;
            TaggedIntervals = taggedIntervals;
        }

        /// <summary>
        /// The untagged time by day, a day running from shiftDayStart hours after midnight.
        /// </summary>
        public UntaggedDateIntervals[] GetUntaggedActiveIntervalsByDate(int shiftDayStart)
        {
            var shift = TimeSpan.FromHours(shiftDayStart);
            // Grouping by new Date(start - shift) picks the same day as SplitByDay, so each piece
            // falls whole into one day. Offsets count from the day's midnight, not from the shift:
            // with shift 4, a piece at 02:00 the next calendar day gets offset 93600.
            return ActiveIntervals
                .SelectMany(a => Subtract(a, TaggedIntervals.OrderBy(c => c.Start)))
                .SelectMany(a => SplitByDay(a, shift))
                .GroupBy(a => new Date(a.Start - shift))
                .OrderBy(a => a.Key)
                .Select(a => new UntaggedDateIntervals(a.Key, a.OrderBy(c => c.Start)
                    .Select(c => new Interval<int>((int)(c.Start - a.Key.StartDateTime()).TotalSeconds, (int)(c.End - a.Key.StartDateTime()).TotalSeconds)).ToArray()))
                .ToArray();
        }

        /// <summary>
        /// Walks the tags in start order, with start marking the end of the time covered so far.
        /// With active 09:00–12:00 and tags 10:00–10:30 and 10:15–11:00, it yields 09:00–10:00,
        /// moves start to 10:30 and then 11:00, and finally yields 11:00–12:00.
        /// </summary>
        private static IEnumerable<Interval<DateTime>> Subtract(Interval<DateTime> interval, IEnumerable<Interval<DateTime>> tagged)
        {
            var start = interval.Start;
            foreach (var tag in tagged.Where(a => a.End > interval.Start && a.Start < interval.End))
            {
                if (tag.Start > start)
                    yield return new Interval<DateTime>(start, tag.Start);
                // A tag that ends inside time an earlier, longer tag already covered leaves start
                // where it is.
                if (tag.End > start)
                    start = tag.End;
            }
            if (start < interval.End)
                yield return new Interval<DateTime>(start, interval.End);
        }

        /// <summary>
        /// Cuts at each boundary of midnight plus shift: with shift 4, 22:00 to 06:00 the next day
        /// gives 22:00–04:00 and 04:00–06:00.
        /// </summary>
        private static IEnumerable<Interval<DateTime>> SplitByDay(Interval<DateTime> interval, TimeSpan shift)
        {
            for (var start = interval.Start; start < interval.End;)
            {
                var dayEnd = new Date(start - shift).StartDateTime().AddDays(1) + shift;
                var end = dayEnd < interval.End ? dayEnd : interval.End;
                yield return new Interval<DateTime>(start, end);
                start = end;
            }
        }
    }
}
