using System;
using Oblatix.CyveTor.Shared;

namespace Oblatix.CyveTor.Server.Mailing
{
    /// <summary>
    /// The week, month or year a report covers and the one before it, as first and last day. The
    /// report covers the last whole period before the date, or with forceCurrentPeriod the period
    /// the date is in.
    /// </summary>
    public class MailPeriod
    {
        public MailReportType ReportType { get; }

        public Tuple<DateTime, DateTime> Current { get; }

        public Tuple<DateTime, DateTime> Previous { get; }

        public MailPeriod(MailReportType reportType, DateTime date, DayOfWeek firstDayOfWeek, bool forceCurrentPeriod)
        {
            ReportType = reportType;
            var start = GetStart(date.Date, firstDayOfWeek);
            if (!forceCurrentPeriod)
                start = GetStart(start.AddDays(-1), firstDayOfWeek);
            Current = Tuple.Create(start, GetStart(start, firstDayOfWeek, 1).AddDays(-1));
            var previousStart = GetStart(start.AddDays(-1), firstDayOfWeek);
            Previous = Tuple.Create(previousStart, start.AddDays(-1));
        }

        private DateTime GetStart(DateTime date, DayOfWeek firstDayOfWeek, int periodsAfter = 0)
        {
            switch (ReportType)
            {
                case MailReportType.Weekly:
                    return new Date(date).WeekStartDate(firstDayOfWeek).StartDateTime().AddDays(7 * periodsAfter);
                case MailReportType.Monthly:
                    return new DateTime(date.Year, date.Month, 1).AddMonths(periodsAfter);
                default:
                    return new DateTime(date.Year + periodsAfter, 1, 1);
            }
        }
    }
}
