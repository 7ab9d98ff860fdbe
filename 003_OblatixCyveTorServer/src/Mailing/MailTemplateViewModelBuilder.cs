using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Server.ExcelExport;
using Oblatix.CyveTor.Server.Handlers.WebSite;
using Oblatix.CyveTor.Server.Handlers.WebSite.Analytics;
using Oblatix.CyveTor.Server.Settings;
using Oblatix.CyveTor.Server.Tools;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.DayStartShift;
using Oblatix.CyveTor.Shared.Display;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.Reporting;
using Oblatix.CyveTor.Shared.Reporting.CommonQueries;
using Oblatix.CyveTor.Shared.Reporting.ReportQueries;
using Oblatix.CyveTor.Shared.Reporting.ReportQueries.Tags;

namespace Oblatix.CyveTor.Server.Mailing
{
    public class MailTemplateViewModelBuilder
    {

        private readonly TopGroupsReportService _topGroupsReportService;
        private readonly AnalyticsService _analyticsService;
        private readonly ActiveDaysReport _activeDaysReport;
        private readonly RangeServiceProvider _rangeServiceProvider;
        private readonly Shared.Teams.TeamDatabase _teamDatabase;
        private readonly Shared.Reporting.ReportQueries.Tags.TagReports _tagReports;
        private readonly GlobalAppSettings _globalAppSettings;
        private readonly string _dateFormat;

        private string FormatDouble(double? a, string c, bool d = false, string g = null, int i = 1)
        {
            if (!a.HasValue)
            {
                return null;
            }
            var j = new System.Globalization.NumberFormatInfo
            {
                NumberDecimalSeparator = c
            };
            // Fixed-point output with exactly i decimals (default 1), rounding away extra digits;
            // for example 12.345 with separator "," and i = 1 becomes "12,3".
            var s = a.Value.ToString("0." + new string('0', i), j);
            // Only a strictly positive value gets "+"; negatives already carry "-" from ToString,
            // and zero is shown unsigned.
            if (d && a.Value > 0.0)
            {
                s = "+" + s;
            }
            if (!string.IsNullOrEmpty(g))
            {
                s = s + g;
            }
            return s;
        }
        private string FormatDuration(long? a, string c, bool d, bool g = false, bool i = false)
        {
            if (!a.HasValue)
            {
                return null;
            }
            // The input is a count of seconds, so 5400 becomes 1 h 30 min.
            var j = TimeSpan.FromSeconds(a.Value);
            // Decimal-hours output applies only when the 3.2 statistics format is on and i
            // (clock-style output) is false; for example 5400 s gives "1.50h", or "+1.50h" when g
            // requests a sign.
            if (d && !i)
            {
                return FormatDouble(j.TotalHours, c, g, "h", 2);
            }
            // Minutes and hours are taken as absolute values so a negative span shows as one
            // leading sign instead of "-1:-30".
            var s = Math.Abs(j.Minutes);
            // Hours come from TotalHours, so spans over a day are not wrapped; 93600 s gives
            // "26:00".
            var t = string.Format("{0}:{1}", Math.Abs((int) j.TotalHours), s.ToString("D2"));
            if (g)
            {
                // When g is set, a positive value gets "+" and a negative one "-"; zero is shown
                // unsigned.
                t = a.Value > 0 ? "+" + t : a.Value < 0 ? "-" + t : t;
            }
            return t;
        }
        private string FormatTime(long? a, bool c)
        {
            if (!a.HasValue)
            {
                return null;
            }
            // The value is seconds since midnight.
            var d = TimeSpan.FromSeconds(a.Value);
            if (c)
            {
                // The "hh\:mm" format reads only the hour and minute parts, so a value of 24 h or
                // more loses its whole days.
                return d.ToString("hh\\:mm");
            }
            // Ticks turn the span into a time on the minimal date so it can be shown as a 12-hour
            // clock with AM/PM; 30600 s gives "8:30 AM". A negative span makes the DateTime
            // constructor throw.
            return new DateTime(d.Ticks).ToString("h:mm tt", System.Globalization.DateTimeFormatInfo.InvariantInfo);
        }
        /// <summary>
        /// Lists at most five users with the most days, then rolls any others up into one summary
        /// line.
        /// </summary>
        private string[] FormatUserNoOfDays(UserNoOfDays[] a)
        {
            var c = 5;
            // This query is deferred, so each Take/Skip/Count/Sum below sorts the input again; all
            // of them see the same order.
            var d = from i in a
                orderby i.NoOfDays descending
                select i;
            var g = (from r in d.Take(c)
                select r.Name + " (" + FormatDays(r.NoOfDays, false, true) + ")").ToList();
            // The summary line appears only when there are more than five users, so a list of
            // exactly five has no "0 other users" entry.
            if (a.Length > c)
            {
                g.Add(string.Format("{0} other users ({1})", d.Skip(c).Count(), FormatDays(d.Skip(c).Sum(s => s.NoOfDays), false, true)));
            }
            return g.ToArray();
        }

        /// <summary>
        /// Builds a dashboard deep link. The range and today's date use _dateFormat (M-d-yyyy).
        /// teamId is added only when it is present and non-zero, so zero means all users. g is the
        /// server base URL; a trailing slash is removed so the URL never has "//#".
        /// </summary>
        private string GetUrl(string a, Tuple<DateTime, DateTime> c, int? d, string g)
        {
            return
                (g.TrimEnd('/') + "/#" + a + "?groupBy=2&from=" + ((c.Item1).ToString(_dateFormat)) + "&to=" + ((c.Item2).ToString(_dateFormat)) + "&dayDate=" + ((DateTime.Today).ToString(_dateFormat)) + (d.HasValue && d != 0 ? string.Format("&teamId={0}", d) : ""));
        }
        private string GetAttendanceUrl(Tuple<DateTime, DateTime> a, int? c, string d)
        {
            return GetUrl("/analytics/attendance", a, c, d);
        }
        private string GetOvertimeUrl(Tuple<DateTime, DateTime> a, int? c, string d)
        {
            return GetUrl("/analytics/overtime", a, c, d);
        }
        private string GetStartEndUrl(Tuple<DateTime, DateTime> a, int? c, string d)
        {
            return GetUrl("/analytics/startEnd", a, c, d);
        }
        private string GetDashboardUrl(Tuple<DateTime, DateTime> a, int? c, string d)
        {
            return GetUrl("/analytics/dashboard", a, c, d);
        }
        private string GetUsageUrl(Tuple<DateTime, DateTime> a, int? c, string d)
        {
            return GetUrl("/analytics/usage", a, c, d);
        }
        private string GetWebSitesUrl(Tuple<DateTime, DateTime> a, int? c, string d)
        {
            return GetUrl("/analytics/groups/websites", a, c, d);
        }
        private string GetCategoriesUrl(Tuple<DateTime, DateTime> a, int? c, string d)
        {
            return GetUrl("/analytics/groups/categories", a, c, d);
        }
        private string GetApplicationsUrl(Tuple<DateTime, DateTime> a, int? c, string d)
        {
            return GetUrl("/analytics/groups/applications", a, c, d);
        }
        private string GetTagsUrl(Tuple<DateTime, DateTime> a, int? c, string d)
        {
            return GetUrl("/analytics/drill-down-tags", a, c, d);
        }
        private string GetTotalHoursUrl(Tuple<DateTime, DateTime> a, int? c, string d)
        {
            return GetUrl("/analytics/totalHours", a, c, d);
        }
        private string FormatDays(int? a, bool c = false, bool d = false)
        {
            // The short form gives "3d"; the long form gives "3 days", or "1 day" for exactly 1 or
            // -1.
            var g = d ? new[]
            {
                "d", "d"
            } : new[]
            {
                " day", " days"
            };
            if (!a.HasValue)
            {
                return null;
            }
            // The singular/plural choice uses the absolute value, so a trend of -1 reads "-1d" or
            // "-1 day".
            var i = Math.Abs(a.Value) == 1 ? string.Format("{0}{1}", a, g[0]) : string.Format("{0}{1}", a, g[1]);
            // The sign is added only for trends (c) and only above zero; negatives already carry
            // "-".
            if (c && a.Value > 0)
            {
                i = "+" + i;
            }
            return i;
        }
        private string FormatUser(int? a)
        {
            if (!a.HasValue)
            {
                return null;
            }
            // Reached only with a value, so 0 and negatives take the plural form.
            if (a == 1)
            {
                return "1 user";
            }
            return string.Format("{0} users", a);
        }

        private string GetPeriodName(MailPeriod a)
        {
            // This covers more period types than GetTitle, which throws on any type other than
            // these three.
            switch (a.ReportType)
            {
                case MailReportType.Annual:
                    return "year";
                case MailReportType.Monthly:
                    return "month";
                case MailReportType.Weekly:
                    return "week";
                default:
                    return "period";
            }
        }

        private async Task<string> GetSubtitleAsync(int teamId, CancellationToken cancellationToken)
        {
            var f = await GetTeamNameAsync(teamId, cancellationToken).ConfigureAwait(false);
            return "Team: " + f;
        }
        /// <summary>
        /// The team must exist; a null result from the lookup would make the Name access throw.
        /// </summary>
        private async Task<string> GetTeamNameAsync(int teamId, CancellationToken cancellationToken)
        {
            var t = await _teamDatabase.GetAsync(teamId, cancellationToken).ConfigureAwait(false);
            return t.Name;
        }
        private async Task<string> GetSubjectAsync(MailPeriod period, string subjectTemplate, int? teamId, CancellationToken cancellationToken)
        {
            string text;
            // A team ID of 0 is treated the same as no team, matching the URL and subtitle checks.
            if (teamId.HasValue && teamId != 0)
            {
                var a = period;
                var c = subjectTemplate;
                var d = MailReportSubjectTemplateHelper.TeamKeyword.Keyword;
                var e = await GetTeamNameAsync(teamId.Value, cancellationToken).ConfigureAwait(false);
                // The team name is substituted before the range keyword. A team name that contains
                // the range keyword text would therefore also be replaced.
                text = GetTitle(a, c.Replace(d, e), false);
            }
            else
            {
                text = GetTitle(period, subjectTemplate, false);
            }
            var value = text;
            // The result is capped at 512 characters to keep a long team name or template within
            // bounds.
            return value.Substring(0, Math.Min(value.Length, 512));
        }

        /// <summary>
        /// d adds a line break between "week" and the dates for HTML use. Month and day names use
        /// invariant culture, so the result is always in English.
        /// </summary>
        private string GetTitle(MailPeriod a, string c, bool d)
        {
            string text; const string b = "ddd, MMM dd, yyyy";
            switch (a.ReportType)
            {
                case MailReportType.Annual:
                    text = string.Format("year {0}", a.Current.Item1.Year);
                    break;
                case MailReportType.Monthly:
                    // Example: "March, 2024".
                    text = string.Format("{0}, {1}", a.Current.Item1.ToString("MMMM", System.Globalization.DateTimeFormatInfo.InvariantInfo), a.Current.Item1.Date.Year);
                    break;
                case MailReportType.Weekly:
                    // Both ends of the range are shown, e.g. "week Mon, Mar 04, 2024 - Sun, Mar
                    // 10, 2024".
                    text = "week" + (d ? "<br/>" : " ") + a.Current.Item1.ToString(b, System.Globalization.DateTimeFormatInfo.InvariantInfo) + " - " + a.Current.Item2.ToString(b, System.Globalization.DateTimeFormatInfo.InvariantInfo);
                    break;
                default:
                    // This throws for any period type other than annual, monthly or weekly, even
                    // though GetPeriodName accepts others.
                    throw new ArgumentException("Mail type not recognized.");
            }
            return c.Replace(MailReportSubjectTemplateHelper.RangeKeyword.Keyword, text);
        }

        private async Task<MailTemplateGroupItemViewModel[]> GetTopCategoriesAsync(string a, string c, int? d, string[] g, int i, string r, string s, IGlobalAppSettingsSnapshot t, CancellationToken u)
        {
            var categoriesReportViewModels = await _topGroupsReportService.GetCategoriesReportAsync(a, c, d, g, i, r, s, u).ConfigureAwait(false);
            // A null report is turned into an empty list so the template always gets an array.
            if (categoriesReportViewModels == null)
            {
                return new MailTemplateGroupItemViewModel[0];
            }
            return (from j in categoriesReportViewModels
                select new MailTemplateGroupItemViewModel(j, t.GetDisplayDecimalSeparator())).ToArray();
        }

        private async Task<MailTemplateGroupItemViewModel[]> GetTopGroupsAsync(int a, string c, string d, int? g, string[] i, int r, string s, string t, IGlobalAppSettingsSnapshot u, CancellationToken x)
        {
            // a is the report group type; the query carries the team filter that the group report
            // uses.
            var commonReportQuery = await _analyticsService.CreateReportQueryAsync(a, g, i, x).ConfigureAwait(false);
            var groupReportViewModels = await _topGroupsReportService.GetReportAsync(a, c, d, r, s, t, commonReportQuery, x).ConfigureAwait(false);
            // A null report is turned into an empty list so the template always gets an array.
            if (groupReportViewModels == null)
            {
                return new MailTemplateGroupItemViewModel[0];
            }
            return (from j in groupReportViewModels
                select new MailTemplateGroupItemViewModel(j, u.GetDisplayDecimalSeparator())).ToArray();
        }

        /// <summary>
        /// Runs the active-days report for one range and builds dashboard figures from it. Presence
        /// start and end are converted to seconds with the day-start shift, so they line up with
        /// the shifted days in the report. Expected hours are passed only when that setting is
        /// enabled; otherwise null.
        /// </summary>
        private async Task<DashboardViewModel> GetDashboardViewModelAsync(Tuple<DateTime, DateTime> range, int? teamId, RangeService rangeService, IGlobalAppSettingsSnapshot settingsSnapshot, CancellationToken cancellationToken)
        {
            var requiredPresence = settingsSnapshot.GetWorkTimeRequiredPresence();
            var expectedWorkHours = settingsSnapshot.GetWorkTimeExpectedWorkHours();
            var dayStartShift = settingsSnapshot.GetDayStartShift();
            var activeDaysResult = await _activeDaysReport.GetAsync(range.Item1.ToString(_dateFormat), range.Item2.ToString(_dateFormat), teamId, null, 2, null, null, cancellationToken).ConfigureAwait(false);
            var expectedPresenceByUser = CustomWorkTimeSettingsHelper.GetExpectedPresenceByUser(settingsSnapshot);
            var expectedWorkHoursByUser = CustomWorkTimeSettingsHelper.GetExpectedWorkHoursByUser(settingsSnapshot);
            return DashboardViewModel.CreateFromResult(activeDaysResult, expectedWorkHours.Enabled ? (double?)expectedWorkHours.Hours : null, settingsSnapshot.GetGeneralFirstDayOfWeek(), WorkTimeSettingsExtensions.StartTimeSpanToSecondsWithDayStartShift(requiredPresence.StartTimeOfDay, dayStartShift), WorkTimeSettingsExtensions.EndTimeSpanToSecondsWithDayStartShift(requiredPresence.EndTimeOfDay, dayStartShift), dayStartShift, settingsSnapshot.GetWorkTimeActiveTime().Source, rangeService, expectedPresenceByUser, expectedWorkHoursByUser);
        }
        public MailTemplateViewModelBuilder(TopGroupsReportService topGroupsReportService, AnalyticsService analyticsService, ActiveDaysReport activeDaysReport, RangeServiceProvider rangeServiceProvider, Shared.Teams.TeamDatabase teamDatabase, Shared.Reporting.ReportQueries.Tags.TagReports tagReports, GlobalAppSettings globalAppSettings)
        {
            _topGroupsReportService = topGroupsReportService;
            _analyticsService = analyticsService;
            _activeDaysReport = activeDaysReport;
            _rangeServiceProvider = rangeServiceProvider;
            _teamDatabase = teamDatabase;
            _tagReports = tagReports;
            _globalAppSettings = globalAppSettings;
            // Every date sent to the report services and written into dashboard links uses this
            // format, so they must accept M-d-yyyy.
            _dateFormat = "M-d-yyyy";
        }

        /// <summary>
        /// Sums tag time per top-level tag and returns the ten largest. Weekly reports fall through
        /// to totals by year; this is fine because only the first total column is read.
        /// </summary>
        private async Task<MailTemplateGroupItemViewModel[]> GetTopTagsAsync(Tuple<DateTime, DateTime> dateRange, MailReportType reportType, int? teamId, IGlobalAppSettingsSnapshot appSettingsSnapshot, CancellationToken cancellationToken)
        {
            Shared.Reporting.ReportQueries.TagReportTotalBy tagReportTotalBy;
            switch (reportType)
            {
                    case MailReportType.Annual:
                        tagReportTotalBy = TagReportTotalBy.Year;
                        break;
                    case MailReportType.Monthly:
                        tagReportTotalBy = TagReportTotalBy.Month;
                        break;
                    default:
                        tagReportTotalBy = TagReportTotalBy.Year;
                        break;
            }

            var commonReportQuery = await _analyticsService.CreateReportQueryAsync(ReportGroupType.TopTag, teamId, null, cancellationToken).ConfigureAwait(false);
            var report = await _tagReports.GetAsync(new GetTagsQuery(SharedDateTimeHelper.ToDate(dateRange.Item1), SharedDateTimeHelper.ToDate(dateRange.Item2), null, null, null, tagReportTotalBy, null, commonReportQuery), cancellationToken).ConfigureAwait(false);
            // This return also prevents a division by a zero total when computing percentages.
            if (report.Rows.Length == 0)
            {
                return new MailTemplateGroupItemViewModel[0];
            }
            // Only column 0 of each row's totals is used. The percentage denominator covers all
            // rows, including those beyond the top ten.
            var total = report.TotalSeconds.Sum(a => a[0]);
            return report.Rows
                .Select((row, index) => new
                {
                    TopTag = Shared.Tags.TagUtil.GetAllSingleTagsInSingleCasingFromTagCombination(row.Key)[0],
                    Duration = report.TotalSeconds[index][0]
                })
                .GroupBy(a => a.TopTag, StringComparer.OrdinalIgnoreCase)
                .OrderByDescending(a => a.Sum(c => c.Duration))
                .Select(a =>
                {
                    var size = a.Sum(c => c.Duration);
                    return new MailTemplateGroupItemViewModel
                    {
                        DisplayName = a.Key,
                        Percentage = Convert.ToInt32(size/(double) total*100.0),
                        DisplayValue = FormatDuration(size, appSettingsSnapshot.GetDisplayDecimalSeparator(), appSettingsSnapshot.GetDisplayStatisticsTimeSpanFormat() == Shared.AppSettings.TimeSpanFormat.Threetwo)
                    };
                })
                .Take(10)
                .ToArray();
        }

        /// <summary>
        /// Builds the full mail model: title, subject, stat tables comparing the current and
        /// previous period, and top groups for the current period only.
        /// </summary>
        public async Task<MailTemplateViewModel> BuildAsync(DateTime currentDate, MailReportType reportType, int? teamId, bool forceCurrentPeriod, string subjectTemplate, CancellationToken cancellationToken)
        {
            // A single snapshot is used throughout so every table sees the same settings.
            var settingsSnapshot = _globalAppSettings.GetSnapshot();

            var rangeService = await _rangeServiceProvider.CreateAsync(cancellationToken).ConfigureAwait(false);

            // The first day of the week decides weekly boundaries; forceCurrentPeriod is passed on
            // to MailPeriod.
            var mailPeriod = new MailPeriod(reportType, currentDate, settingsSnapshot.GetGeneralFirstDayOfWeek(), forceCurrentPeriod);

            var currDashbrd = await GetDashboardViewModelAsync(mailPeriod.Current, teamId, rangeService, settingsSnapshot, cancellationToken).ConfigureAwait(false);
            // Both periods are queried with the same team filter and range service so their
            // numbers can be compared.
            var prevDashbrd = await GetDashboardViewModelAsync(mailPeriod.Previous, teamId, rangeService, settingsSnapshot, cancellationToken).ConfigureAwait(false);

            // The top-achievers table and per-user alert details are shown only if either period
            // has more than one user.
            var multipleUsers = currDashbrd.NoOfAllUsers > 1 || prevDashbrd.NoOfAllUsers > 1;

            var serverUrl = settingsSnapshot.GetActualServerUrl();
            var dto = new MailTemplateViewModel
            {
                ServerUrl = serverUrl,
                DashboardUrl = GetDashboardUrl(mailPeriod.Current, teamId, serverUrl),
                Title = await GetSubjectAsync(mailPeriod, subjectTemplate, teamId, cancellationToken).ConfigureAwait(false),
                Subject = await GetSubjectAsync(mailPeriod, subjectTemplate, teamId, cancellationToken).ConfigureAwait(false),
                WeekendDays = currDashbrd.WeekendDays.Length,
                WorkFreeDays = currDashbrd.WorkFreeDays.Length,
                WorkTotalDays = currDashbrd.WorkTotalDays.Length,
                Period = GetPeriodName(mailPeriod)
            };

            var model = dto;
            // Only a real team (non-null, non-zero) gets a "Team: ..." subtitle.
            if (teamId != null && teamId != 0)
            {
                // This lookup ignores the caller's cancellation token.
                model.Subtitle = await GetSubtitleAsync(teamId.Value, CancellationToken.None).ConfigureAwait(false);
            }

            var templateTableViewModels = new List<MailTemplateTableViewModel>()
            {
                GetAttendanceDetailsTable(mailPeriod, currDashbrd, prevDashbrd, teamId, settingsSnapshot),
                GetWorktimeDetailsTable(mailPeriod, currDashbrd, prevDashbrd, teamId, settingsSnapshot),
                GetAverageWorkdayTable(mailPeriod, currDashbrd, prevDashbrd, teamId, settingsSnapshot)
            };
            if (multipleUsers)
            {
                templateTableViewModels.Add(GetTopAchieversTable(mailPeriod, currDashbrd, prevDashbrd, teamId, settingsSnapshot));
            }
            // Alerts appear only if at least one work-time rule is on; each row inside also checks
            // its own setting.
            if ((settingsSnapshot.GetWorkTimeRequiredPresence().Enabled || settingsSnapshot.GetWorkTimeExpectedWorkHours().Enabled))
            {
                templateTableViewModels.Add(GetWorktimeAlertsTable(mailPeriod, currDashbrd, prevDashbrd, teamId, multipleUsers, settingsSnapshot));
            }

            // Tables are ordered by their Order field, not by insertion: attendance 1, worktime 2,
            // alerts 3, average 4, achievers 5.
            model.Tables = (from a in templateTableViewModels
                orderby a.Order
                select a).ToArray();
            var mailTemplateViewModel = model;
            // model, mailTemplateViewModel and dto all refer to the same object, so setting Groups
            // here changes the model returned below.
            dto.Groups = new[]
            {
                new MailTemplateGroupViewModel
                {
                    // The numbers 1 and 3 passed to GetTopGroupsAsync below are report group
                    // types, paired with the application and website links.
                    Url = GetApplicationsUrl(mailPeriod.Current, teamId, serverUrl),
                    Name = "Applications",
                    Items = await GetTopGroupsAsync(1, mailPeriod.Current.Item1.ToString(_dateFormat), mailPeriod.Current.Item2.ToString(_dateFormat), teamId, null, 10, null, null, settingsSnapshot, cancellationToken).ConfigureAwait(false)
                },
                new MailTemplateGroupViewModel
                {
                    Url = GetWebSitesUrl(mailPeriod.Current, teamId, serverUrl),
                    Name = "Websites",
                    Items = await GetTopGroupsAsync(3, mailPeriod.Current.Item1.ToString(_dateFormat), mailPeriod.Current.Item2.ToString(_dateFormat), teamId, null, 10, null, null, settingsSnapshot, cancellationToken).ConfigureAwait(false)
                },
                new MailTemplateGroupViewModel
                {
                    Url = GetCategoriesUrl(mailPeriod.Current, teamId, serverUrl),
                    Name = "Categories",
                    Items = await GetTopCategoriesAsync(mailPeriod.Current.Item1.ToString(_dateFormat), mailPeriod.Current.Item2.ToString(_dateFormat), teamId, null, 10, null, null, settingsSnapshot, cancellationToken).ConfigureAwait(false)
                },
                new MailTemplateGroupViewModel
                {
                    Url = GetTagsUrl(mailPeriod.Current, teamId, serverUrl),
                    Name = "Tags",
                    Items = await GetTopTagsAsync(mailPeriod.Current, reportType, teamId, settingsSnapshot, cancellationToken).ConfigureAwait(false)
                },

            };
            return mailTemplateViewModel;
        }

        /// <summary>
        /// Attendance rows. Days rows are blank for a period whose attendance percentage is null;
        /// the percent row shows null through FormatDouble.
        /// </summary>
        private MailTemplateTableViewModel GetAttendanceDetailsTable(MailPeriod a, DashboardViewModel c, DashboardViewModel d, int? g, IGlobalAppSettingsSnapshot i)
        {
            var actualServerUrl = i.GetActualServerUrl();
            var displayDecimalSeparator = i.GetDisplayDecimalSeparator();
            return new MailTemplateTableViewModel
            {
                Title = "Attendance details",
                TitleUrl = GetAttendanceUrl(a.Current, g, actualServerUrl),
                Period = GetPeriodName(a),
                Order = 1,
                Rows = new[]
                {
                    new MailTemplateTableRowViewModel
                    {
                        // The difference is in percentage points. A null on either side gives no
                        // trend; in that case TrendOk is false, since a lifted comparison with
                        // null is false.
                        Title = "User attendance",
                        Current = FormatDouble(c.PercentWorkdaysWorked, displayDecimalSeparator, false, "%"),
                        CurrentUrl = GetAttendanceUrl(a.Current, g, actualServerUrl),
                        Previous = FormatDouble(d.PercentWorkdaysWorked, displayDecimalSeparator, false, "%"),
                        PreviousUrl = GetAttendanceUrl(a.Previous, g, actualServerUrl),
                        Trend = FormatDouble(c.PercentWorkdaysWorked - d.PercentWorkdaysWorked, displayDecimalSeparator, true, "%"),
                        TrendOk = c.PercentWorkdaysWorked - d.PercentWorkdaysWorked >= 0
                    },
                    new MailTemplateTableRowViewModel
                    {
                        Title = "Days worked",
                        Current = c.PercentWorkdaysWorked == null ? null : FormatDays(c.NoOfWorkDaysWorked, false, true),
                        CurrentUrl = GetAttendanceUrl(a.Current, g, actualServerUrl),
                        Previous = d.PercentWorkdaysWorked == null ? null : FormatDays(d.NoOfWorkDaysWorked, false, true),
                        PreviousUrl = GetAttendanceUrl(a.Previous, g, actualServerUrl),
                        Trend = c.PercentWorkdaysWorked == null || d.PercentWorkdaysWorked == null ? null : FormatDays(c.NoOfWorkDaysWorked - d.NoOfWorkDaysWorked, true, true),
                        TrendOk = c.NoOfWorkDaysWorked - d.NoOfWorkDaysWorked >= 0
                    },
                    new MailTemplateTableRowViewModel
                    {
                        Title = "Days absent",
                        Current = c.PercentWorkdaysWorked == null ? null : FormatDays(c.NoOfWorkDaysNotWorked, false, true),
                        CurrentUrl = GetAttendanceUrl(a.Current, g, actualServerUrl),
                        Previous = d.PercentWorkdaysWorked == null ? null : FormatDays(d.NoOfWorkDaysNotWorked, false, true),
                        PreviousUrl = GetAttendanceUrl(a.Previous, g, actualServerUrl),
                        Trend = c.PercentWorkdaysWorked == null || d.PercentWorkdaysWorked == null ? null : FormatDays(c.NoOfWorkDaysNotWorked - d.NoOfWorkDaysNotWorked, true, true),
                        TrendOk = c.NoOfWorkDaysNotWorked - d.NoOfWorkDaysNotWorked <= 0
                    }
                }
            };
        }

        /// <summary>
        /// Total hours always appear. The overtime rows appear only when expected work hours are
        /// enabled. Rows are then sorted by Order, so "Overtime %" (0) comes before the total (2).
        /// </summary>
        private MailTemplateTableViewModel GetWorktimeDetailsTable(MailPeriod a, DashboardViewModel c, DashboardViewModel d, int? g, IGlobalAppSettingsSnapshot i)
        {
            var actualServerUrl = i.GetActualServerUrl();
            var displayDecimalSeparator = i.GetDisplayDecimalSeparator();
            var statTimespanFormat = i.GetDisplayStatisticsTimeSpanFormat() == TimeSpanFormat.Threetwo;
            var a1 = new List<MailTemplateTableRowViewModel>();
            var list = a1;
            var workTotal = new MailTemplateTableRowViewModel
            {
                Title = "Total work hours",
                Current = c.PercentWorkdaysWorked == null ? null : FormatDuration(c.ActualWorkTime, displayDecimalSeparator, statTimespanFormat),
                CurrentUrl = GetTotalHoursUrl(a.Current, g, actualServerUrl),
                Previous = d.PercentWorkdaysWorked == null ? null : FormatDuration(d.ActualWorkTime, displayDecimalSeparator, statTimespanFormat),
                PreviousUrl = GetTotalHoursUrl(a.Previous, g, actualServerUrl),
                Trend = c.PercentWorkdaysWorked == null || d.PercentWorkdaysWorked == null ? null : FormatDuration(c.ActualWorkTime - d.ActualWorkTime, displayDecimalSeparator, statTimespanFormat, true),
                TrendOk = (c.ActualWorkTime - d.ActualWorkTime) >= 0L,
                Order = 2
            };
            list.Add(workTotal);
            var a2 = a1;
            // A period with no attendance percentage shows blanks here, as in the other tables.
            if (i.GetWorkTimeExpectedWorkHours().Enabled)
            {
                var end = new[]
                {
                    new MailTemplateTableRowViewModel
                    {
                        // PercentHoursWorked of 100 means hours met exactly, so 112.5 is shown as
                        // "+12.5%".
                        Title = "Overtime %",
                        Current = c.PercentWorkdaysWorked == null ? null : (c.PercentHoursWorked == null ? null : FormatDouble(c.PercentHoursWorked - 100, displayDecimalSeparator, true, "%")),
                        CurrentUrl = GetOvertimeUrl(a.Current, g, actualServerUrl),
                        Previous = d.PercentWorkdaysWorked == null ? null : (d.PercentHoursWorked == null ? null : FormatDouble(d.PercentHoursWorked - 100, displayDecimalSeparator, true, "%")),
                        PreviousUrl = GetOvertimeUrl(a.Previous, g, actualServerUrl),
                        Trend = c.PercentWorkdaysWorked == null || d.PercentWorkdaysWorked == null ? null : (c.PercentHoursWorked == null || d.PercentHoursWorked == null ? null : FormatDouble(c.PercentHoursWorked - d.PercentHoursWorked, displayDecimalSeparator, true, "%")),
                        TrendOk = c.PercentHoursWorked - d.PercentHoursWorked >= 0.0,
                        Order = 0
                    },
                    new MailTemplateTableRowViewModel
                    {
                        Title = "Overtime Total",
                        Current = c.PercentWorkdaysWorked == null ? null : FormatDuration(c.Overtime, displayDecimalSeparator, statTimespanFormat, true),
                        CurrentUrl = GetOvertimeUrl(a.Current, g, actualServerUrl),
                        Previous = d.PercentWorkdaysWorked == null ? null : FormatDuration(d.Overtime, displayDecimalSeparator, statTimespanFormat, true),
                        PreviousUrl = GetOvertimeUrl(a.Previous, g, actualServerUrl),
                        Trend = c.PercentWorkdaysWorked == null || d.PercentWorkdaysWorked == null ? null : FormatDuration(c.Overtime - d.Overtime, displayDecimalSeparator, statTimespanFormat, true),
                        TrendOk = c.Overtime - d.Overtime >= 0L,
                        Order = 1
                    },
                    new MailTemplateTableRowViewModel
                    {
                        Title = "Expected work hours",
                        Current = c.PercentWorkdaysWorked == null ? null : FormatDuration(c.RequiredWorkTime, displayDecimalSeparator, statTimespanFormat),
                        CurrentUrl = GetOvertimeUrl(a.Current, g, actualServerUrl),
                        Previous = d.PercentWorkdaysWorked == null ? null : FormatDuration(d.RequiredWorkTime, displayDecimalSeparator, statTimespanFormat),
                        PreviousUrl = GetOvertimeUrl(a.Previous, g, actualServerUrl),
                        Trend = c.PercentWorkdaysWorked == null || d.PercentWorkdaysWorked == null ? null : FormatDuration(c.RequiredWorkTime - d.RequiredWorkTime, displayDecimalSeparator, statTimespanFormat, true),
                        TrendOk = c.RequiredWorkTime - d.RequiredWorkTime >= 0L,
                        Order = 3
                    }
                };
                a2.AddRange(end);
            }
            return new MailTemplateTableViewModel
            {
                Title = "Worktime details",
                TitleUrl = GetOvertimeUrl(a.Current, g, actualServerUrl),
                Period = GetPeriodName(a),
                Rows = (from row in list orderby row.Order select row).ToArray(),
                Order = 2
            };
        }

        /// <summary>
        /// Alert rows count days that broke a work-time rule. i (multiple users) adds user counts
        /// and the per-user top-five breakdown.
        /// </summary>
        private MailTemplateTableViewModel GetWorktimeAlertsTable(MailPeriod a, DashboardViewModel c, DashboardViewModel d, int? g, bool i, IGlobalAppSettingsSnapshot r)
        {
            var list = new List<MailTemplateTableRowViewModel>();
            var requiredPresence = r.GetWorkTimeRequiredPresence();
            var expectedWorkHours = r.GetWorkTimeExpectedWorkHours();
            var dayStartShift = r.GetDayStartShift();
            var actualServerUrl = r.GetActualServerUrl();
            var displayDecimalSeparator = r.GetDisplayDecimalSeparator();
            var statTimespanFormat = r.GetDisplayStatisticsTimeSpanFormat() == TimeSpanFormat.Threetwo;
            var flag = r.GetDisplayHourFormat() == DisplayHourFormat.Everything;
            if (expectedWorkHours.Enabled)
            {
                var a2 = list;
                var end = new MailTemplateTableRowViewModel
                {
                    Title = "Worktime less than expected",
                    Subtitle = !r.CanUpdateWorkTimeCustomWorkTime() && r.GetWorkTimeCustomWorkTime().Count != 0 ? null : ("EXPECTED: " + FormatDuration(WorkTimeSettingsExtensions.ExpectedWorkHoursToSeconds(expectedWorkHours.Hours), displayDecimalSeparator, statTimespanFormat)),
                    Current = c.PercentWorkdaysWorked == null ? null : (FormatDays(c.NoOfWorkedLessThanRequiredTimeDays) + (i ? " (" + FormatUser(c.NoOfWorkedLessThanRequiredTimeUsers) + ")" : "")),
                    CurrentSubInfo = i ? FormatUserNoOfDays(c.WorkedLessThanRequiredTimeDaysByUsers) : null,
                    CurrentUrl = GetOvertimeUrl(a.Current, g, actualServerUrl),
                    Previous = d.PercentWorkdaysWorked == null ? null : (FormatDays(d.NoOfWorkedLessThanRequiredTimeDays) + (i ? " (" + FormatUser(d.NoOfWorkedLessThanRequiredTimeUsers) + ")" : "")),
                    PreviousSubInfo = i ? FormatUserNoOfDays(d.WorkedLessThanRequiredTimeDaysByUsers) : null,
                    PreviousUrl = GetOvertimeUrl(a.Previous, g, actualServerUrl),
                    Trend = c.PercentWorkdaysWorked == null || d.PercentWorkdaysWorked == null ? null : FormatDays(c.NoOfWorkedLessThanRequiredTimeDays - d.NoOfWorkedLessThanRequiredTimeDays, true, true),
                    TrendOk = c.NoOfWorkedLessThanRequiredTimeDays - d.NoOfWorkedLessThanRequiredTimeDays <= 0,
                    AlignVertical = true
                };
                a2.Add(end);
            }
            if (requiredPresence.Enabled)
            {
                var a3 = list;
                var end = new[]
                {
                    new MailTemplateTableRowViewModel
                    {
                        // Expected start and end are shown as clock times after applying the
                        // day-start shift, in 24-hour form only when the hour format is
                        // "Everything".
                        Title = "Late arrival",
                        Subtitle = !r.CanUpdateWorkTimeCustomWorkTime() && r.GetWorkTimeCustomWorkTime().Count != 0 ? null : ("EXPECTED: " + FormatTime(WorkTimeSettingsExtensions.StartTimeSpanToSecondsWithDayStartShift(requiredPresence.StartTimeOfDay, dayStartShift), flag)),
                        Current = c.PercentWorkdaysWorked == null ? null : (FormatDays(c.NoOfLateArrivalDays) + (i ? " (" + FormatUser(c.NoOfLateArrivalUsers) + ")" : "")),
                        CurrentSubInfo = i ? FormatUserNoOfDays(c.LateArrivalDaysByUsers) : null,
                        CurrentUrl = GetOvertimeUrl(a.Current, g, actualServerUrl),
                        Previous = d.PercentWorkdaysWorked == null ? null : (FormatDays(d.NoOfLateArrivalDays) + (i ? " (" + FormatUser(d.NoOfLateArrivalUsers) + ")" : "")),
                        PreviousSubInfo = i ? FormatUserNoOfDays(d.LateArrivalDaysByUsers) : null,
                        PreviousUrl = GetOvertimeUrl(a.Previous, g, actualServerUrl),
                        Trend = c.PercentWorkdaysWorked == null || d.PercentWorkdaysWorked == null ? null : FormatDays(c.NoOfLateArrivalDays - d.NoOfLateArrivalDays, true, true),
                        TrendOk = c.NoOfLateArrivalDays - d.NoOfLateArrivalDays <= 0,
                        AlignVertical = true
                    },
                    new MailTemplateTableRowViewModel
                    {
                        Title = "Early leave",
                        Subtitle = !r.CanUpdateWorkTimeCustomWorkTime() && r.GetWorkTimeCustomWorkTime().Count != 0 ? null : ("EXPECTED: " + FormatTime(WorkTimeSettingsExtensions.EndTimeSpanToSecondsWithDayStartShift(requiredPresence.EndTimeOfDay, dayStartShift), flag)),
                        Current = c.PercentWorkdaysWorked == null ? null : (FormatDays(c.NoOfEarlyLeaveDays) + (i ? " (" + FormatUser(c.NoOfEarlyLeaveUsers) + ")" : "")),
                        CurrentSubInfo = i ? FormatUserNoOfDays(c.EarlyLeaveDaysByUsers) : null,
                        CurrentUrl = GetOvertimeUrl(a.Current, g, actualServerUrl),
                        Previous = d.PercentWorkdaysWorked == null ? null : (FormatDays(d.NoOfEarlyLeaveDays) + (i ? " (" + FormatUser(d.NoOfEarlyLeaveUsers) + ")" : "")),
                        PreviousSubInfo = i ? FormatUserNoOfDays(d.EarlyLeaveDaysByUsers) : null,
                        PreviousUrl = GetOvertimeUrl(a.Previous, g, actualServerUrl),
                        Trend = c.PercentWorkdaysWorked == null || d.PercentWorkdaysWorked == null ? null : FormatDays(c.NoOfEarlyLeaveDays - d.NoOfEarlyLeaveDays, true, true),
                        TrendOk = c.NoOfEarlyLeaveDays - d.NoOfEarlyLeaveDays <= 0,
                        AlignVertical = true
                    }
                };
                a3.AddRange(end);
            }
            return new MailTemplateTableViewModel
            {
                Title = "Worktime alerts",
                TitleUrl = GetDashboardUrl(a.Current, g, r.GetActualServerUrl()),
                Period = GetPeriodName(a),
                Rows = list.ToArray(),
                Order = 3
            };
        }

        /// <summary>
        /// Average start, end, duration, active, away and interruptions. Trends are shown
        /// clock-style as h:mm with a sign. An earlier start and less away time or fewer
        /// interruptions count as improvements.
        /// </summary>
        private MailTemplateTableViewModel GetAverageWorkdayTable(MailPeriod rangeType, DashboardViewModel currentDashboard, DashboardViewModel previousDashboard, int? teamId, IGlobalAppSettingsSnapshot settingsSnapshot)
        {
            var actualServerUrl = settingsSnapshot.GetActualServerUrl();
            var displayHhmm = settingsSnapshot.GetDisplayHourFormat() == DisplayHourFormat.Everything;
            var displayDecimalSeparator = settingsSnapshot.GetDisplayDecimalSeparator();
            var statTimespanFormat = settingsSnapshot.GetDisplayStatisticsTimeSpanFormat() == TimeSpanFormat.Threetwo;
            var model = new MailTemplateTableViewModel
            {
                Title = "Average workday",
                TitleUrl = GetDashboardUrl(rangeType.Current, teamId, actualServerUrl),
                Period = GetPeriodName(rangeType),
                Order = 4,
                Rows = new[]
                {
                    new MailTemplateTableRowViewModel
                    {
                        // Start and end times show even with no attendance; a null average gives
                        // an empty cell and no trend.
                        Title = "Start time",
                        Current = FormatTime(currentDashboard.AvgStartTime, displayHhmm),
                        CurrentUrl = GetStartEndUrl(rangeType.Current, teamId, actualServerUrl),
                        Previous = FormatTime(previousDashboard.AvgStartTime, displayHhmm),
                        PreviousUrl = GetStartEndUrl(rangeType.Previous, teamId, actualServerUrl),
                        Trend = FormatDuration(currentDashboard.AvgStartTime - previousDashboard.AvgStartTime, displayDecimalSeparator, statTimespanFormat, true, true),
                        TrendOk = (currentDashboard.AvgStartTime - previousDashboard.AvgStartTime) <= 0
                    },
                    new MailTemplateTableRowViewModel
                    {
                        Title = "End time",
                        Current = FormatTime(currentDashboard.AvgEndTime, displayHhmm),
                        CurrentUrl = GetStartEndUrl(rangeType.Current, teamId, actualServerUrl),
                        Previous = FormatTime(previousDashboard.AvgEndTime, displayHhmm),
                        PreviousUrl = GetStartEndUrl(rangeType.Previous, teamId, actualServerUrl),
                        Trend = FormatDuration(currentDashboard.AvgEndTime - previousDashboard.AvgEndTime, displayDecimalSeparator, statTimespanFormat, true, true),
                        TrendOk = (currentDashboard.AvgEndTime - previousDashboard.AvgEndTime) >= 0
                    },
                    new MailTemplateTableRowViewModel
                    {
                        Title = "Time at work",
                        Current = FormatDuration(currentDashboard.AvgDuration, displayDecimalSeparator, statTimespanFormat, false, true),
                        CurrentUrl = GetStartEndUrl(rangeType.Current, teamId, actualServerUrl),
                        Previous = FormatDuration(previousDashboard.AvgDuration, displayDecimalSeparator, statTimespanFormat, false, true),
                        PreviousUrl = GetStartEndUrl(rangeType.Previous, teamId, actualServerUrl),
                        Trend = FormatDuration(currentDashboard.AvgDuration - previousDashboard.AvgDuration, displayDecimalSeparator, statTimespanFormat, true, true),
                        TrendOk = (currentDashboard.AvgDuration - previousDashboard.AvgDuration) >= 0
                    },
                    new MailTemplateTableRowViewModel
                    {
                        Title = "Active",
                        Current = currentDashboard.PercentWorkdaysWorked == null ? null : FormatDuration(currentDashboard.AvgActive, displayDecimalSeparator, statTimespanFormat, false, true),
                        CurrentUrl = GetUsageUrl(rangeType.Current, teamId, actualServerUrl),
                        Previous = previousDashboard.PercentWorkdaysWorked == null ? null : FormatDuration(previousDashboard.AvgActive, displayDecimalSeparator, statTimespanFormat, false, true),
                        PreviousUrl = GetUsageUrl(rangeType.Previous, teamId, actualServerUrl),
                        Trend = currentDashboard.PercentWorkdaysWorked == null || previousDashboard.PercentWorkdaysWorked == null ? null : FormatDuration(currentDashboard.AvgActive - previousDashboard.AvgActive, displayDecimalSeparator, statTimespanFormat, true, true),
                        TrendOk = (currentDashboard.AvgActive - previousDashboard.AvgActive) >= 0
                    },
                    new MailTemplateTableRowViewModel
                    {
                        Title = "Away",
                        Current = currentDashboard.PercentWorkdaysWorked == null ? null : FormatDuration(currentDashboard.AvgAway, displayDecimalSeparator, statTimespanFormat, false, true),
                        CurrentUrl = GetUsageUrl(rangeType.Current, teamId, actualServerUrl),
                        Previous = previousDashboard.PercentWorkdaysWorked == null ? null : FormatDuration(previousDashboard.AvgAway, displayDecimalSeparator, statTimespanFormat, false, true),
                        PreviousUrl = GetUsageUrl(rangeType.Previous, teamId, actualServerUrl),
                        Trend = currentDashboard.PercentWorkdaysWorked == null || previousDashboard.PercentWorkdaysWorked == null ? null : FormatDuration(currentDashboard.AvgAway - previousDashboard.AvgAway, displayDecimalSeparator, statTimespanFormat, true, true),
                        TrendOk = (currentDashboard.AvgAway - previousDashboard.AvgAway) <= 0
                    },
                    new MailTemplateTableRowViewModel
                    {
                        Title = "Interruptions per day",
                        Current = currentDashboard.PercentWorkdaysWorked == null ? null : FormatDouble(currentDashboard.AvgNoOfInteruptions, displayDecimalSeparator),
                        CurrentUrl = GetUsageUrl(rangeType.Current, teamId, actualServerUrl),
                        Previous = previousDashboard.PercentWorkdaysWorked == null ? null : FormatDouble(previousDashboard.AvgNoOfInteruptions, displayDecimalSeparator),
                        PreviousUrl = GetUsageUrl(rangeType.Previous, teamId, actualServerUrl),
                        Trend = currentDashboard.PercentWorkdaysWorked == null || previousDashboard.PercentWorkdaysWorked == null ? null : FormatDouble(currentDashboard.AvgNoOfInteruptions - previousDashboard.AvgNoOfInteruptions, displayDecimalSeparator, true),
                        TrendOk = (currentDashboard.AvgNoOfInteruptions - previousDashboard.AvgNoOfInteruptions) <= 0.0
                    }
                }
            };
            return model;
        }

        /// <summary>
        /// Shows one named person per category for each period, with trends turned off. A missing
        /// person gives a null name and a one-element array holding null.
        /// </summary>
        private MailTemplateTableViewModel GetTopAchieversTable(MailPeriod a, DashboardViewModel c, DashboardViewModel d, int? g, IGlobalAppSettingsSnapshot i)
        {
            var actualServerUrl = i.GetActualServerUrl();
            var displayHhmm = i.GetDisplayHourFormat() == DisplayHourFormat.Everything;
            var displayDecimalSeparator = i.GetDisplayDecimalSeparator();
            var statTimespanFormat = i.GetDisplayStatisticsTimeSpanFormat() == TimeSpanFormat.Threetwo;
            return new MailTemplateTableViewModel
            {
                TrendEnabled = false,
                Title = "Top achievers",
                TitleUrl = GetDashboardUrl(a.Current, g, actualServerUrl),
                Period = GetPeriodName(a),
                Order = 5,
                Rows = new[]
                {
                    new MailTemplateTableRowViewModel
                    {
                        // On-the-job and away values are durations; the earliest and latest values
                        // are clock times in seconds from midnight.
                        Title = "Most on the job",
                        Current = c.MostOnTheJob?.Name,
                        CurrentSubInfo = new[]
                        {
                            FormatDuration(c.MostOnTheJob?.Value, displayDecimalSeparator, statTimespanFormat)
                        },
                        CurrentUrl = GetTotalHoursUrl(a.Current, g, actualServerUrl),
                        Previous = d.MostOnTheJob?.Name,
                        PreviousSubInfo = new[]
                        {
                            FormatDuration(d.MostOnTheJob?.Value, displayDecimalSeparator, statTimespanFormat)
                        },
                        PreviousUrl = GetTotalHoursUrl(a.Previous, g, actualServerUrl)
                    },
                    new MailTemplateTableRowViewModel
                    {
                        Title = "Least away",
                        Current = c.LeastAway?.Name,
                        CurrentSubInfo = new[]
                        {
                            FormatDuration(c.LeastAway?.Value, displayDecimalSeparator, statTimespanFormat)
                        },
                        CurrentUrl = GetUsageUrl(a.Current, g, actualServerUrl),
                        Previous = d.LeastAway?.Name,
                        PreviousSubInfo = new[]
                        {
                            FormatDuration(d.LeastAway?.Value, displayDecimalSeparator, statTimespanFormat)
                        },
                        PreviousUrl = GetUsageUrl(a.Previous, g, actualServerUrl)
                    },
                    new MailTemplateTableRowViewModel
                    {
                        Title = "Earliest person",
                        Current = c.EarliestPerson?.Name,
                        CurrentSubInfo = new[]
                        {
                            FormatTime(c.EarliestPerson?.Value, displayHhmm)
                        },
                        CurrentUrl = GetStartEndUrl(a.Current, g, actualServerUrl),
                        Previous = d.EarliestPerson?.Name,
                        PreviousSubInfo = new[]
                        {
                            FormatTime(d.EarliestPerson?.Value, displayHhmm)
                        },
                        PreviousUrl = GetStartEndUrl(a.Previous, g, actualServerUrl)
                    },
                    new MailTemplateTableRowViewModel
                    {
                        Title = "Latest to go home",
                        Current = c.LatestToGoHome?.Name,
                        CurrentSubInfo = new[]
                        {
                            FormatTime(c.LatestToGoHome?.Value, displayHhmm)
                        },
                        CurrentUrl = GetStartEndUrl(a.Current, g, actualServerUrl),
                        Previous = d.LatestToGoHome?.Name,
                        PreviousSubInfo = new[]
                        {
                            FormatTime(d.LatestToGoHome?.Value, displayHhmm)
                        },
                        PreviousUrl = GetStartEndUrl(a.Previous, g, actualServerUrl)
                    }
                }
            };
        }
    }
}
