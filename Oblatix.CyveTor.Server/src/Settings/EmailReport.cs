using System;

namespace Oblatix.CyveTor.Server.Settings
{
    /// <summary>
    /// One e-mail report as stored ("emailReporting.reports"); its send state is kept apart under
    /// the same Id.
    /// </summary>
    public class EmailReport
    {
        public string Id { get; set; }

        public bool IsWeeklySelected { get; set; }

        public bool IsMonthlySelected { get; set; }

        public bool IsYearlySelected { get; set; }

        public string[] Recipients { get; set; }

        public int? TeamId { get; set; }

        public string Subject { get; set; }

        public TimeSpan TimeOfDay { get; set; }
    }
}
