using System;

namespace Oblatix.CyveTor.Server.Settings
{
    /// <summary>
    /// When the report with the same Id was last sent ("emailReportingState.reports").
    /// </summary>
    public class EmailReportState
    {
        public string Id { get; set; }

        public DateTime? WeeklyLastSent { get; set; }

        public DateTime? MonthlyLastSent { get; set; }

        public DateTime? YearlyLastSent { get; set; }
    }
}
