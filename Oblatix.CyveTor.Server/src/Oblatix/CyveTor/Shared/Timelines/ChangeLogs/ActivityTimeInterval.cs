using System;

namespace Oblatix.CyveTor.Shared.Timelines.ChangeLogs
{
    public class ActivityTimeInterval
    {
        public DateTimeOffset Start { get; }

        public DateTimeOffset End { get; }

        /// <summary>
        /// Private, so every instance has End &gt;= Start. Equal ends give an empty interval.
        /// </summary>
        private ActivityTimeInterval(DateTimeOffset start, DateTimeOffset end)
        {
            Start = start;
            End = end;
        }

        /// <summary>
        /// Null when the interval ends before it starts.
        /// </summary>
        public static ActivityTimeInterval CreateValidOrNull(DateTimeOffset start, DateTimeOffset end) =>
            end < start ? null : new ActivityTimeInterval(start, end);
    }
}
