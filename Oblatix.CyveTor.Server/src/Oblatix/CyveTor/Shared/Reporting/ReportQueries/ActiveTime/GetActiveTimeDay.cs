using System;

namespace Oblatix.CyveTor.Shared.Reporting.ReportQueries.ActiveTime
{
    /// <summary>
    /// One active day: the average first start and last end over the group's timelines, as times
    /// from the day's midnight (past 24 hours when the day start shift carries them over), and the
    /// active time and interruptions (gaps) of its merged active periods.
    /// </summary>
    public class GetActiveTimeDay
    {
        public Date Day { get; }

        public TimeSpan ActiveAverageStartTime { get; }

        public TimeSpan ActiveAverageEndTime { get; }

        public TimeSpan ActiveTime { get; }

        public int Interruptions { get; }

        public GetActiveTimeDay(Date day, TimeSpan activeAverageStartTime, TimeSpan activeAverageEndTime, TimeSpan activeTime, int interruptions)
        {
            Day = day;
            ActiveAverageStartTime = activeAverageStartTime;
            ActiveAverageEndTime = activeAverageEndTime;
            ActiveTime = activeTime;
            Interruptions = interruptions;
        }
    }
}
