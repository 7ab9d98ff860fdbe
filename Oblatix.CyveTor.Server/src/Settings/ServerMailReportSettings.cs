/*
 * Holds one email report's editable settings, plus the subject template keywords and the two stock
 * subject templates that a new report can start from.
 */
using System;

namespace Oblatix.CyveTor.Server.Settings
{
    /// <summary>
    /// A placeholder token and its human-readable description; both are set only through the
    /// constructor.
    /// </summary>
    public class MailReportSubjectTemplateKeyword
    {
        public string Keyword { get; private set; }
        public string Description { get; private set; }

        public MailReportSubjectTemplateKeyword(string keyword, string description)
        {
            this.Keyword = keyword;
            Description = description;
        }
    }

    public class MailReportSubjectTemplateHelper
    {
            public static MailReportSubjectTemplateKeyword TeamKeyword =
            new MailReportSubjectTemplateKeyword("[team]", "Team name");

            public static MailReportSubjectTemplateKeyword RangeKeyword =
            new MailReportSubjectTemplateKeyword("[range]", "Time range of report");

            /// <summary>
            /// Static fields initialize in textual order, so TeamKeyword and RangeKeyword must stay
            /// declared above this line or this concatenation would throw on a null keyword.
            /// Result: "Team [team] Worktime report for [range]".
            /// </summary>
            public static string TeamSubjectTemplate = "Team " + TeamKeyword.Keyword + " Worktime report for " +
                                                       RangeKeyword.Keyword;

            /// <summary>
            /// Evaluates to "Worktime report for [range]", which is the subject a newly constructed
            /// ServerMailReportSettings receives.
            /// </summary>
            public static string EveryoneSubjectTemplate = "Worktime report for " + RangeKeyword.Keyword;
    }

    public class ServerMailReportSettings
    {
        public DateTime? MonthlyLastSend { get; set; }
        public DateTime? WeeklyLastSend { get; set; }
        public DateTime? AnnualLastSend { get; set; }
        public bool IsWeeklySelected { get; set; }
        public bool IsMonthlySelected { get; set; }
        public bool IsAnnualSelected { get; set; }
        /// <summary>
        /// Newline-separated list; MailReportSettingsHelper joins and splits it on "\n".
        /// </summary>
        public string Recipients { get; set; }
        public int TeamId { get; set; }
        public string Id { get; set; }
        public string SubjectTemplate { get; set; }

        public string TeamSubjectTemplate { get; set; }
        
        public string EveryoneSubjectTemplate { get; set; }

        public TimeSpan? StartTime { get; set; }

        /// <summary>
        /// A new report has all three periods selected, no recipients, the everyone subject, TeamId
        /// 0 and no StartTime, which ToSaveFormat stores as TimeSpan.Zero.
        /// </summary>
        public ServerMailReportSettings()
        {
            Recipients = "";
            IsMonthlySelected = true;
            IsWeeklySelected = true;
            IsAnnualSelected = true;
            SubjectTemplate = MailReportSubjectTemplateHelper.EveryoneSubjectTemplate;
        }

        /// <summary>
        /// Copies fields one by one; since they are strings and value types, edits to either object
        /// afterwards do not show in the other.
        /// </summary>
        public ServerMailReportSettings(ServerMailReportSettings origRuleSettings)
        {
            MonthlyLastSend = origRuleSettings.MonthlyLastSend;
            WeeklyLastSend = origRuleSettings.WeeklyLastSend;
            AnnualLastSend = origRuleSettings.AnnualLastSend;
            IsWeeklySelected = origRuleSettings.IsWeeklySelected;
            IsMonthlySelected = origRuleSettings.IsMonthlySelected;
            IsAnnualSelected = origRuleSettings.IsAnnualSelected;
            Recipients = origRuleSettings.Recipients;
            TeamId = origRuleSettings.TeamId;
            Id = origRuleSettings.Id;
            SubjectTemplate = origRuleSettings.SubjectTemplate;
            StartTime = origRuleSettings.StartTime;
        }
    }
}
