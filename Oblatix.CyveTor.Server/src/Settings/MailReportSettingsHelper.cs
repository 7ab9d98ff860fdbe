/*
 * Converts between the two stored objects for an email report, the report definition and its send
 * state, and the single flat ServerMailReportSettings used for editing. The two directions mirror
 * each other field by field, with the exceptions noted on each method.
 */
using System;
using System.Linq;

namespace Oblatix.CyveTor.Server.Settings
{
    public static class MailReportSettingsHelper
    {
        public static ServerMailReportSettings ToServerMailReportSettings(EmailReport report,
            EmailReportState reportState)
        {
            // Returns null when either half is missing. Recipients are joined with newlines, so
            // ["a", "b"] becomes "a\nb", and a null TeamId becomes 0.
            return (report == null || reportState == null)
                ? null
                : new ServerMailReportSettings
                {
                    WeeklyLastSend = reportState.WeeklyLastSent,
                    MonthlyLastSend = reportState.MonthlyLastSent,
                    AnnualLastSend = reportState.YearlyLastSent,
                    IsWeeklySelected = report.IsWeeklySelected,
                    IsMonthlySelected = report.IsMonthlySelected,
                    IsAnnualSelected = report.IsYearlySelected,
                    Recipients = string.Join("\n", report.Recipients),
                    TeamId = report.TeamId ?? 0,
                    Id = report.Id,
                    SubjectTemplate = report.Subject,
                    StartTime = report.TimeOfDay
                };
        }

        /// <summary>
        /// Splits the settings back into a report and its state, both carrying the same Id so they
        /// can be matched again. Recipients must be non-null, and an empty string splits into one
        /// empty entry, not an empty array. TeamId 0 is saved as 0, not null, and a missing
        /// StartTime is saved as TimeSpan.Zero.
        /// </summary>
        public static (EmailReport, EmailReportState) ToSaveFormat(ServerMailReportSettings reportSettings)
        {
            var savedReport = new EmailReport
            {
                IsWeeklySelected = reportSettings.IsWeeklySelected,
                IsMonthlySelected = reportSettings.IsMonthlySelected,
                IsYearlySelected = reportSettings.IsAnnualSelected,
                Recipients = reportSettings.Recipients.Split("\n"),
                TeamId = reportSettings.TeamId,
                Id = reportSettings.Id,
                Subject = reportSettings.SubjectTemplate,
                TimeOfDay = reportSettings.StartTime ?? TimeSpan.Zero
            };
            var savedReportState = new EmailReportState
            {
                Id = reportSettings.Id,
                MonthlyLastSent = reportSettings.MonthlyLastSend,
                WeeklyLastSent = reportSettings.WeeklyLastSend,
                YearlyLastSent = reportSettings.AnnualLastSend
            };
            return (savedReport, savedReportState);
        }
    }
}
