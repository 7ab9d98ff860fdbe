using Oblatix.CyveTor.Shared.Intervals;

namespace Oblatix.CyveTor.Shared.Reporting.ReportQueries.UntaggedTime
{
    /// <summary>
    /// A day's intervals as seconds from the day's midnight.
    /// </summary>
    public class UntaggedDateIntervals
    {
        public Date Date { get; }

        public Interval<int>[] Intervals { get; }

        public UntaggedDateIntervals(Date date, Interval<int>[] intervals)
        {
            Date = date;
            Intervals = intervals;
        }
    }
}
