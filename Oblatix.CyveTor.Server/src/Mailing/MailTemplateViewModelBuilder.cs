/*
 * Builds the data for a periodic work-time summary mail. BuildAsync takes one settings snapshot,
 * gets the current and previous date ranges from MailPeriod and loads one DashboardViewModel for
 * each range. It then turns that pair into comparison tables whose rows hold a current value, a
 * previous value and a trend. It also adds four top-ten group lists (applications, websites,
 * categories, tags) for the current range, each linked to its analytics page. The private Format
 * helpers turn nullable numbers, seconds and day counts into display text and pass null through,
 * so a missing statistic becomes an empty cell.
 */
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
using Oblatix.CyveTor.Shared.Reporting.ReportQueries.ActiveTime;
using Oblatix.CyveTor.Shared.Reporting.ReportQueries.Tags;

namespace Oblatix.CyveTor.Server.Mailing
{
    /// <summary>
    /// Every field is readonly and set once in the constructor. Each BuildAsync call reads its own
    /// settings snapshot and creates its own range service, so nothing from one mail build carries
    /// over into the next.
    /// </summary>
    public class MailTemplateViewModelBuilder
    {

        private readonly TopGroupsReportService _topGroupsReportService;
        private readonly AnalyticsService _analyticsService;
        private readonly ActiveDaysReport _activeDaysReport;
        private readonly RangeServiceProvider _rangeServiceProvider;
        private readonly Shared.Teams.TeamDatabase _teamDatabase;
        private readonly TagReports _tagReports;
        private readonly GlobalAppSettings _globalAppSettings;
        /// <summary>
        /// The constructor sets this to one fixed pattern. It formats both the report-query bounds
        /// and the dates in the deep links, so a link always names the same range as the figures
        /// beside it.
        /// </summary>
        private readonly string _dateFormat;

        /// <summary>
        /// Returns null for a missing value, so callers can pass nullable arithmetic straight in: a
        /// trend such as current minus previous becomes null when either side is null. showSign
        /// adds "+" only above zero, because negatives already print "-".
        /// </summary>
        private string FormatDouble(double? value, string decimalSeparator, bool showSign = false, string suffix = null, int decimals = 1)
        {
            if (!value.HasValue)
            {
                return null;
            }
            // A newly constructed NumberFormatInfo starts from invariant defaults, so only the
            // decimal separator follows the display setting and the minus sign stays "-".
            var numberFormat = new System.Globalization.NumberFormatInfo
            {
                NumberDecimalSeparator = decimalSeparator
            };
            // Fixed-point output with exactly the given number of decimals (default 1), rounding
            // away extra digits; for example 12.345 with separator "," and 1 decimal becomes "12,3".
            var text = value.Value.ToString("0." + new string('0', decimals), numberFormat);
            if (showSign && value.Value > 0.0)
            {
                text = "+" + text;
            }
            // The suffix is appended after the sign and the number, so 4.5 with showSign and "%"
            // gives "+4.5%".
            if (!string.IsNullOrEmpty(suffix))
            {
                text = text + suffix;
            }
            return text;
        }
        /// <summary>
        /// Formats a number of seconds either as decimal hours or as hours:minutes. In the h:mm
        /// form the hours come from TotalHours, so lengths of more than a day keep counting (90000
        /// s gives "25:00"). Leftover seconds are dropped rather than rounded (5459 s gives
        /// "1:30"). Only the magnitude is printed; a sign appears only when showSign is set.
        /// </summary>
        private string FormatDuration(long? seconds, string decimalSeparator, bool decimalHours, bool showSign = false, bool clockStyle = false)
        {
            if (!seconds.HasValue)
            {
                return null;
            }
            // TimeSpan.FromSeconds accepts negative values, which is how trend differences arrive
            // here.
            var duration = TimeSpan.FromSeconds(seconds.Value);
            // Decimal-hours output applies only when the 3.2 statistics format is on and clockStyle
            // is false; for example 5400 s gives "1.50h", or "+1.50h" when showSign requests a
            // sign.
            if (decimalHours && !clockStyle)
            {
                return FormatDouble(duration.TotalHours, decimalSeparator, showSign, "h", 2);
            }
            // Abs is taken on both parts because for -5400 s TotalHours is -1.5 and Minutes is
            // -30, which would otherwise print "-1:-30". The sign is added back below, from
            // seconds.
            var minutes = Math.Abs(duration.Minutes);
            // Taking the sign from seconds rather than from the hour part matters: for -1800 s the
            // hours truncate to 0, giving "0:30", and showSign still turns it into "-0:30".
            var text = string.Format("{0}:{1}", Math.Abs((int) duration.TotalHours), minutes.ToString("D2"));
            if (showSign)
            {
                // When showSign is set, a positive value gets "+" and a negative one "-"; zero is
                // shown unsigned.
                text = seconds.Value > 0 ? "+" + text : seconds.Value < 0 ? "-" + text : text;
            }
            return text;
        }
        /// <summary>
        /// Turns seconds since midnight into a clock time. hour24 selects a zero-padded 24-hour
        /// form, so 30600 s gives "08:30"; otherwise the AM/PM form gives "8:30 AM". Both forms
        /// show only the time of day, so 90000 s shows as 01:00 or 1:00 AM.
        /// </summary>
        private string FormatTime(long? secondsOfDay, bool hour24)
        {
            if (!secondsOfDay.HasValue)
            {
                return null;
            }
            var time = TimeSpan.FromSeconds(secondsOfDay.Value);
            if (hour24)
            {
                // The colon is escaped because TimeSpan custom formats require literal characters
                // to be escaped; "hh" is the 0 to 23 hour component, not total hours.
                return time.ToString("hh\\:mm");
            }
            // The seconds become a DateTime on the first day of the calendar so a DateTime pattern
            // can supply the AM/PM marker. Invariant info keeps the marker in English. A negative
            // value would make the DateTime constructor throw.
            return new DateTime(time.Ticks).ToString("h:mm tt", System.Globalization.DateTimeFormatInfo.InvariantInfo);
        }
        /// <summary>
        /// Produces the per-user breakdown lines under an alert cell, most days first. It gives at
        /// most five "Name (Nd)" lines, then one summary line for everyone else. With seven users
        /// there are six lines, the last reading like "2 other users (3d)", where 3d is the two
        /// remaining users' days added together. An empty array gives an empty result.
        /// </summary>
        private string[] FormatUserNoOfDays(UserNoOfDays[] users)
        {
            var maxListed = 5;
            // The descending sort is stable, so users with equal counts keep their input order,
            // and that order decides who is cut at the fifth place.
            var byDays = from user in users
                orderby user.NoOfDays descending
                select user;
            var lines = (from user in byDays.Take(maxListed)
                select user.Name + " (" + FormatDays(user.NoOfDays, false, true) + ")").ToList();
            // The check uses the input length, so exactly five users produce no summary line.
            if (users.Length > maxListed)
            {
                lines.Add(string.Format("{0} other users ({1})", byDays.Skip(maxListed).Count(), FormatDays(byDays.Skip(maxListed).Sum(user => user.NoOfDays), false, true)));
            }
            return lines.ToArray();
        }

        /// <summary>
        /// Builds a dashboard deep link. The range and today's date use _dateFormat (M-d-yyyy).
        /// teamId is added only when it is present and non-zero, so zero means all users. serverUrl
        /// is the server base URL; a trailing slash is removed so the URL never has "//#".
        /// </summary>
        private string GetUrl(string path, Tuple<DateTime, DateTime> range, int? teamId, string serverUrl)
        {
            // dayDate comes from the server's local clock at build time, not from the report
            // range, so the same range built on different days yields different links.
            return
                (serverUrl.TrimEnd('/') + "/#" + path + "?groupBy=2&from=" + range.Item1.ToString(_dateFormat) + "&to=" + range.Item2.ToString(_dateFormat) + "&dayDate=" + DateTime.Today.ToString(_dateFormat) + (teamId.HasValue && teamId != 0 ? string.Format("&teamId={0}", teamId) : ""));
        }
        /// <summary>
        /// Each of these wrappers only fixes the client route handed to GetUrl; range and team
        /// handling are the same for all of them.
        /// </summary>
        private string GetAttendanceUrl(Tuple<DateTime, DateTime> range, int? teamId, string serverUrl)
        {
            return GetUrl("/analytics/attendance", range, teamId, serverUrl);
        }
        private string GetOvertimeUrl(Tuple<DateTime, DateTime> range, int? teamId, string serverUrl)
        {
            return GetUrl("/analytics/overtime", range, teamId, serverUrl);
        }
        private string GetStartEndUrl(Tuple<DateTime, DateTime> range, int? teamId, string serverUrl)
        {
            return GetUrl("/analytics/startEnd", range, teamId, serverUrl);
        }
        private string GetDashboardUrl(Tuple<DateTime, DateTime> range, int? teamId, string serverUrl)
        {
            return GetUrl("/analytics/dashboard", range, teamId, serverUrl);
        }
        private string GetUsageUrl(Tuple<DateTime, DateTime> range, int? teamId, string serverUrl)
        {
            return GetUrl("/analytics/usage", range, teamId, serverUrl);
        }
        private string GetWebSitesUrl(Tuple<DateTime, DateTime> range, int? teamId, string serverUrl)
        {
            return GetUrl("/analytics/groups/websites", range, teamId, serverUrl);
        }
        private string GetCategoriesUrl(Tuple<DateTime, DateTime> range, int? teamId, string serverUrl)
        {
            return GetUrl("/analytics/groups/categories", range, teamId, serverUrl);
        }
        private string GetApplicationsUrl(Tuple<DateTime, DateTime> range, int? teamId, string serverUrl)
        {
            return GetUrl("/analytics/groups/applications", range, teamId, serverUrl);
        }
        private string GetTagsUrl(Tuple<DateTime, DateTime> range, int? teamId, string serverUrl)
        {
            return GetUrl("/analytics/drill-down-tags", range, teamId, serverUrl);
        }
        private string GetTotalHoursUrl(Tuple<DateTime, DateTime> range, int? teamId, string serverUrl)
        {
            return GetUrl("/analytics/totalHours", range, teamId, serverUrl);
        }
        /// <summary>
        /// Chooses singular or plural from the absolute value, so -1 gives "-1 day" and 0 gives "0
        /// days". In the short form both units are "d", so 3 with showSign gives "+3d". A null
        /// count returns null, which the table rows show as an empty cell.
        /// </summary>
        private string FormatDays(int? days, bool showSign = false, bool shortForm = false)
        {
            var units = shortForm ? new[]
            {
                "d", "d"
            } : new[]
            {
                " day", " days"
            };
            if (!days.HasValue)
            {
                return null;
            }
            var text = Math.Abs(days.Value) == 1 ? string.Format("{0}{1}", days, units[0]) : string.Format("{0}{1}", days, units[1]);
            // The sign is added only for trends (showSign) and only above zero; negatives already
            // carry "-".
            if (showSign && days.Value > 0)
            {
                text = "+" + text;
            }
            return text;
        }
        /// <summary>
        /// 0 and every count other than 1 take the plural, as in "0 users". A null count gives
        /// null, and string concatenation in the alert rows treats that as an empty string inside
        /// the parentheses.
        /// </summary>
        private string FormatUser(int? users)
        {
            if (!users.HasValue)
            {
                return null;
            }
            if (users == 1)
            {
                return "1 user";
            }
            return string.Format("{0} users", users);
        }

        /// <summary>
        /// Supplies the noun the tables show for the period. A report type outside the three known
        /// ones falls back to "period" here, whereas GetTitle throws for it.
        /// </summary>
        private string GetPeriodName(MailPeriod period)
        {
            switch (period.ReportType)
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

        /// <summary>
        /// Looks the team up by id, so BuildAsync calls it only for a non-zero team.
        /// </summary>
        private async Task<string> GetSubtitleAsync(int teamId, CancellationToken cancellationToken)
        {
            var teamName = await GetTeamNameAsync(teamId, cancellationToken).ConfigureAwait(false);
            return "Team: " + teamName;
        }
        private async Task<string> GetTeamNameAsync(int teamId, CancellationToken cancellationToken)
        {
            // Name is read without a null check, so the id must resolve to a team.
            var team = await _teamDatabase.GetAsync(teamId, cancellationToken).ConfigureAwait(false);
            return team.Name;
        }
        /// <summary>
        /// Fills the subject template in two passes. The team keyword is replaced first, and only
        /// for a non-zero team, which is the only case that looks up the team name. The range
        /// keyword is then replaced through GetTitle without an HTML break. The result is capped at
        /// 512 characters; Math.Min keeps Substring in range for shorter text.
        /// </summary>
        private async Task<string> GetSubjectAsync(MailPeriod period, string subjectTemplate, int? teamId, CancellationToken cancellationToken)
        {
            string text;
            if (teamId.HasValue && teamId != 0)
            {
                var teamName = await GetTeamNameAsync(teamId.Value, cancellationToken).ConfigureAwait(false);
                text = GetTitle(period, subjectTemplate.Replace(MailReportSubjectTemplateHelper.TeamKeyword.Keyword, teamName), false);
            }
            else
            {
                text = GetTitle(period, subjectTemplate, false);
            }
            return text.Substring(0, Math.Min(text.Length, 512));
        }

        /// <summary>
        /// htmlLineBreak adds a line break between "week" and the dates for HTML use. Month and day
        /// names use invariant culture, so the result is always in English.
        /// </summary>
        private string GetTitle(MailPeriod period, string subjectTemplate, bool htmlLineBreak)
        {
            // Annual uses only the start year, Monthly uses the start date's full month name and
            // year, and Weekly prints both ends of the range with the day pattern. Only Weekly
            // reads the end date.
            string range; const string dayFormat = "ddd, MMM dd, yyyy";
            switch (period.ReportType)
            {
                case MailReportType.Annual:
                    range = string.Format("year {0}", period.Current.Item1.Year);
                    break;
                case MailReportType.Monthly:
                    range = string.Format("{0}, {1}", period.Current.Item1.ToString("MMMM", System.Globalization.DateTimeFormatInfo.InvariantInfo), period.Current.Item1.Date.Year);
                    break;
                case MailReportType.Weekly:
                    range = "week" + (htmlLineBreak ? "<br/>" : " ") + period.Current.Item1.ToString(dayFormat, System.Globalization.DateTimeFormatInfo.InvariantInfo) + " - " + period.Current.Item2.ToString(dayFormat, System.Globalization.DateTimeFormatInfo.InvariantInfo);
                    break;
                // Any other report type throws ArgumentException, so a new MailReportType needs a
                // case here before mails for it can be built.
                default:
                    throw new ArgumentException("Mail type not recognized.");
            }
            // Replace substitutes every occurrence of the range keyword and leaves any other text
            // in the template as it is.
            return subjectTemplate.Replace(MailReportSubjectTemplateHelper.RangeKeyword.Keyword, range);
        }

        /// <summary>
        /// Unlike GetTopGroupsAsync, categories come from one call that takes the team and user
        /// filters directly. A null report yields an empty array, so the section renders with no
        /// rows. Each entry is wrapped together with the display decimal separator.
        /// </summary>
        private async Task<MailTemplateGroupItemViewModel[]> GetTopCategoriesAsync(string from, string to, int? teamId, string[] userIds, int count, string keyFilter, string excludeFilter, IGlobalAppSettingsSnapshot settingsSnapshot, CancellationToken cancellationToken)
        {
            var categoriesReportViewModels = await _topGroupsReportService.GetCategoriesReportAsync(from, to, teamId, userIds, count, keyFilter, excludeFilter, cancellationToken).ConfigureAwait(false);
            if (categoriesReportViewModels == null)
            {
                return new MailTemplateGroupItemViewModel[0];
            }
            return (from viewModel in categoriesReportViewModels
                select new MailTemplateGroupItemViewModel(viewModel, settingsSnapshot.GetDisplayDecimalSeparator())).ToArray();
        }

        /// <summary>
        /// Used for applications and websites; reportGroupType selects which. The two awaits must
        /// run in this order because the report needs the query object. count caps the number of
        /// entries; BuildAsync passes 10 and no key or exclude filters.
        /// </summary>
        private async Task<MailTemplateGroupItemViewModel[]> GetTopGroupsAsync(int reportGroupType, string from, string to, int? teamId, string[] userIds, int count, string keyFilter, string excludeFilter, IGlobalAppSettingsSnapshot settingsSnapshot, CancellationToken cancellationToken)
        {
            // The query carries the team filter that the group report uses.
            var commonReportQuery = await _analyticsService.CreateReportQueryAsync(reportGroupType, teamId, userIds, cancellationToken).ConfigureAwait(false);
            var groupReportViewModels = await _topGroupsReportService.GetReportAsync(reportGroupType, from, to, count, keyFilter, excludeFilter, commonReportQuery, cancellationToken).ConfigureAwait(false);
            if (groupReportViewModels == null)
            {
                return new MailTemplateGroupItemViewModel[0];
            }
            return (from viewModel in groupReportViewModels
                select new MailTemplateGroupItemViewModel(viewModel, settingsSnapshot.GetDisplayDecimalSeparator())).ToArray();
        }

        /// <summary>
        /// Gathers everything one period's statistics need and hands it to
        /// DashboardViewModel.CreateFromResult. That covers the per-user active-days report for the
        /// range, the expected daily hours (null when that rule is off) and the required start and
        /// end times converted to seconds with the day start shift applied. It also passes the
        /// first day of week, the active-time source and per-user custom expectations.
        /// </summary>
        private async Task<DashboardViewModel> GetDashboardViewModelAsync(Tuple<DateTime, DateTime> range, int? teamId, RangeService rangeService, IGlobalAppSettingsSnapshot settingsSnapshot, CancellationToken cancellationToken)
        {
            var requiredPresence = settingsSnapshot.GetWorkTimeRequiredPresence();
            var expectedWorkHours = settingsSnapshot.GetWorkTimeExpectedWorkHours();
            var dayStartShift = settingsSnapshot.GetDayStartShift();
            // The range bounds go out as strings in _dateFormat, the same pattern the links use;
            // the query groups results by user.
            var activeDaysResult = await _activeDaysReport.GetAsync(range.Item1.ToString(_dateFormat), range.Item2.ToString(_dateFormat), teamId, null, ActiveDaysQueryType.ByUser, null, null, cancellationToken).ConfigureAwait(false);
            var expectedPresenceByUser = CustomWorkTimeSettingsHelper.GetExpectedPresenceByUser(settingsSnapshot);
            var expectedWorkHoursByUser = CustomWorkTimeSettingsHelper.GetExpectedWorkHoursByUser(settingsSnapshot);
            return DashboardViewModel.CreateFromResult(activeDaysResult, expectedWorkHours.Enabled ? (double?)expectedWorkHours.Hours : null, settingsSnapshot.GetGeneralFirstDayOfWeek(), WorkTimeSettingsExtensions.StartTimeSpanToSecondsWithDayStartShift(requiredPresence.StartTimeOfDay, dayStartShift), WorkTimeSettingsExtensions.EndTimeSpanToSecondsWithDayStartShift(requiredPresence.EndTimeOfDay, dayStartShift), dayStartShift, settingsSnapshot.GetWorkTimeActiveTime().Source, rangeService, expectedPresenceByUser, expectedWorkHoursByUser);
        }
        /// <summary>
        /// Only stores the collaborators; no I/O happens until BuildAsync runs.
        /// </summary>
        public MailTemplateViewModelBuilder(TopGroupsReportService topGroupsReportService, AnalyticsService analyticsService, ActiveDaysReport activeDaysReport, RangeServiceProvider rangeServiceProvider, Shared.Teams.TeamDatabase teamDatabase, TagReports tagReports, GlobalAppSettings globalAppSettings)
        {
            _topGroupsReportService = topGroupsReportService;
            _analyticsService = analyticsService;
            _activeDaysReport = activeDaysReport;
            _rangeServiceProvider = rangeServiceProvider;
            _teamDatabase = teamDatabase;
            _tagReports = tagReports;
            _globalAppSettings = globalAppSettings;
            _dateFormat = "M-d-yyyy";
        }

        /// <summary>
        /// Ranks tags for the range by summed tracked seconds and returns at most ten. Each report
        /// row is a tag combination that is reduced to its first single tag. Rows sharing that tag,
        /// compared without regard to case, are merged. Percentages are taken against the total of
        /// all rows, so merged entries outside the top ten still count toward it.
        /// </summary>
        private async Task<MailTemplateGroupItemViewModel[]> GetTopTagsAsync(Tuple<DateTime, DateTime> dateRange, MailReportType reportType, int? teamId, IGlobalAppSettingsSnapshot appSettingsSnapshot, CancellationToken cancellationToken)
        {
            TagReportTotalBy tagReportTotalBy;
            // Chooses the totals bucket for the query: Month for monthly mails, and Year for
            // annual mails and every other type.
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

            // No user id filter is passed, so only the team filter applies.
            var commonReportQuery = await _analyticsService.CreateReportQueryAsync(ReportGroupType.TopTag, teamId, null, cancellationToken).ConfigureAwait(false);
            var report = await _tagReports.GetAsync(new GetTagsQuery(SharedDateTimeHelper.ToDate(dateRange.Item1), SharedDateTimeHelper.ToDate(dateRange.Item2), null, null, null, tagReportTotalBy, null, commonReportQuery), cancellationToken).ConfigureAwait(false);
            // An empty report returns before any total is taken.
            if (report.Rows.Length == 0)
            {
                return new MailTemplateGroupItemViewModel[0];
            }
            // Only the first column of each TotalSeconds entry is used. TotalSeconds is read by
            // the same index as Rows, and the Select below depends on that pairing.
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
                    // Worked example: rows whose first tags are "Dev" (3600 s), "dev" (1800 s) and
                    // "QA" (5400 s) give a total of 10800. The first two merge under the casing
                    // seen first, "Dev", with 5400 s, so both entries get 50 percent.
                    // Convert.ToInt32 rounds halves to even, so 12.5 percent becomes 12.
                    var size = a.Sum(c => c.Duration);
                    return new MailTemplateGroupItemViewModel
                    {
                        DisplayName = a.Key,
                        Percentage = Convert.ToInt32(size/(double) total*100.0),
                        DisplayValue = FormatDuration(size, appSettingsSnapshot.GetDisplayDecimalSeparator(), appSettingsSnapshot.GetDisplayStatisticsTimeSpanFormat() == TimeSpanFormat.Threetwo)
                    };
                })
                .Take(10)
                .ToArray();
        }

        /// <summary>
        /// The public entry point. It reads one settings snapshot and passes it to every table, so
        /// all cells follow the same settings even if they change during the build.
        /// forceCurrentPeriod is passed straight to MailPeriod, which supplies both the current and
        /// the previous range. The awaits run one after another, so the data calls are sequential.
        /// </summary>
        public async Task<MailTemplateViewModel> BuildAsync(DateTime currentDate, MailReportType reportType, int? teamId, bool forceCurrentPeriod, string subjectTemplate, CancellationToken cancellationToken)
        {
            var settingsSnapshot = _globalAppSettings.GetSnapshot();

            // One range service is created per build and shared by both dashboard calls.
            var rangeService = await _rangeServiceProvider.CreateAsync(cancellationToken).ConfigureAwait(false);

            // MailPeriod receives the configured first day of week, and the dashboard builder
            // receives the same value, so both use one week start.
            var mailPeriod = new MailPeriod(reportType, currentDate, settingsSnapshot.GetGeneralFirstDayOfWeek(), forceCurrentPeriod);

            // The two dashboard calls are independent and take the same snapshot and range
            // service, so differences between the columns come only from the data.
            var currDashbrd = await GetDashboardViewModelAsync(mailPeriod.Current, teamId, rangeService, settingsSnapshot, cancellationToken).ConfigureAwait(false);
            var prevDashbrd = await GetDashboardViewModelAsync(mailPeriod.Previous, teamId, rangeService, settingsSnapshot, cancellationToken).ConfigureAwait(false);

            // Decides whether user-level content is shown: the top achievers table, plus the user
            // counts and per-user breakdowns in the alerts table. A single user in both periods
            // turns all of it off.
            var multipleUsers = currDashbrd.NoOfAllUsers > 1 || prevDashbrd.NoOfAllUsers > 1;

            var serverUrl = settingsSnapshot.GetActualServerUrl();
            // The weekend, work-free and total day counts are the lengths of the current
            // dashboard's day arrays; the previous period does not feed them.
            var model = new MailTemplateViewModel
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

            // Only a real team gets a subtitle; null and zero both mean no team here, as in
            // GetSubjectAsync and GetUrl.
            if (teamId != null && teamId != 0)
            {
                model.Subtitle = await GetSubtitleAsync(teamId.Value, CancellationToken.None).ConfigureAwait(false);
            }

            // These three tables are always present; the two optional ones are appended below.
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
            // The alerts table is added only when at least one rule is on, and each enabled rule
            // contributes rows, so its row list is never empty.
            if (settingsSnapshot.GetWorkTimeRequiredPresence().Enabled || settingsSnapshot.GetWorkTimeExpectedWorkHours().Enabled)
            {
                templateTableViewModels.Add(GetWorktimeAlertsTable(mailPeriod, currDashbrd, prevDashbrd, teamId, multipleUsers, settingsSnapshot));
            }

            // Sorting by Order puts the tables as attendance (1), worktime (2), alerts (3),
            // average workday (4) and top achievers (5), whatever order they were added in.
            model.Tables = (from a in templateTableViewModels
                orderby a.Order
                select a).ToArray();
            // All four groups cover only the current period and list at most ten entries; there is
            // no previous-period comparison for them.
            model.Groups = new[]
            {
                new MailTemplateGroupViewModel
                {
                    // Applications, websites and categories take their bounds as strings in
                    // _dateFormat, while tags take the DateTime range itself.
                    Url = GetApplicationsUrl(mailPeriod.Current, teamId, serverUrl),
                    Name = "Applications",
                    Items = await GetTopGroupsAsync(ReportGroupType.Application, mailPeriod.Current.Item1.ToString(_dateFormat), mailPeriod.Current.Item2.ToString(_dateFormat), teamId, null, 10, null, null, settingsSnapshot, cancellationToken).ConfigureAwait(false)
                },
                new MailTemplateGroupViewModel
                {
                    Url = GetWebSitesUrl(mailPeriod.Current, teamId, serverUrl),
                    Name = "Websites",
                    Items = await GetTopGroupsAsync(ReportGroupType.Website, mailPeriod.Current.Item1.ToString(_dateFormat), mailPeriod.Current.Item2.ToString(_dateFormat), teamId, null, 10, null, null, settingsSnapshot, cancellationToken).ConfigureAwait(false)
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
            return model;
        }

        /// <summary>
        /// Each row holds a current value, a previous value and a trend. A null
        /// PercentWorkdaysWorked means no data for that period: the day rows then show empty cells,
        /// and a trend needs data on both sides. TrendOk uses lifted comparisons, which are false
        /// when an operand is null, so a missing side never counts as ok. Days absent counts as ok
        /// when it falls or stays equal, the reverse of the other two rows.
        /// </summary>
        private MailTemplateTableViewModel GetAttendanceDetailsTable(MailPeriod mailPeriod, DashboardViewModel current, DashboardViewModel previous, int? teamId, IGlobalAppSettingsSnapshot settingsSnapshot)
        {
            var actualServerUrl = settingsSnapshot.GetActualServerUrl();
            var displayDecimalSeparator = settingsSnapshot.GetDisplayDecimalSeparator();
            return new MailTemplateTableViewModel
            {
                Title = "Attendance details",
                TitleUrl = GetAttendanceUrl(mailPeriod.Current, teamId, actualServerUrl),
                Period = GetPeriodName(mailPeriod),
                Order = 1,
                Rows = new[]
                {
                    new MailTemplateTableRowViewModel
                    {
                        // Example: 80.0 and 75.5 percent give the trend "+4.5%" with TrendOk true;
                        // equal values give "0.0%" and also count as ok.
                        Title = "User attendance",
                        Current = FormatDouble(current.PercentWorkdaysWorked, displayDecimalSeparator, false, "%"),
                        CurrentUrl = GetAttendanceUrl(mailPeriod.Current, teamId, actualServerUrl),
                        Previous = FormatDouble(previous.PercentWorkdaysWorked, displayDecimalSeparator, false, "%"),
                        PreviousUrl = GetAttendanceUrl(mailPeriod.Previous, teamId, actualServerUrl),
                        Trend = FormatDouble(current.PercentWorkdaysWorked - previous.PercentWorkdaysWorked, displayDecimalSeparator, true, "%"),
                        TrendOk = current.PercentWorkdaysWorked - previous.PercentWorkdaysWorked >= 0
                    },
                    new MailTemplateTableRowViewModel
                    {
                        Title = "Days worked",
                        Current = current.PercentWorkdaysWorked == null ? null : FormatDays(current.NoOfWorkDaysWorked, false, true),
                        CurrentUrl = GetAttendanceUrl(mailPeriod.Current, teamId, actualServerUrl),
                        Previous = previous.PercentWorkdaysWorked == null ? null : FormatDays(previous.NoOfWorkDaysWorked, false, true),
                        PreviousUrl = GetAttendanceUrl(mailPeriod.Previous, teamId, actualServerUrl),
                        Trend = current.PercentWorkdaysWorked == null || previous.PercentWorkdaysWorked == null ? null : FormatDays(current.NoOfWorkDaysWorked - previous.NoOfWorkDaysWorked, true, true),
                        TrendOk = current.NoOfWorkDaysWorked - previous.NoOfWorkDaysWorked >= 0
                    },
                    new MailTemplateTableRowViewModel
                    {
                        Title = "Days absent",
                        Current = current.PercentWorkdaysWorked == null ? null : FormatDays(current.NoOfWorkDaysNotWorked, false, true),
                        CurrentUrl = GetAttendanceUrl(mailPeriod.Current, teamId, actualServerUrl),
                        Previous = previous.PercentWorkdaysWorked == null ? null : FormatDays(previous.NoOfWorkDaysNotWorked, false, true),
                        PreviousUrl = GetAttendanceUrl(mailPeriod.Previous, teamId, actualServerUrl),
                        Trend = current.PercentWorkdaysWorked == null || previous.PercentWorkdaysWorked == null ? null : FormatDays(current.NoOfWorkDaysNotWorked - previous.NoOfWorkDaysNotWorked, true, true),
                        TrendOk = current.NoOfWorkDaysNotWorked - previous.NoOfWorkDaysNotWorked <= 0
                    }
                }
            };
        }

        /// <summary>
        /// Always has the total work hours row; the three overtime rows join only when expected
        /// work hours are on. Rows carry their own Order and are sorted at the end, so the final
        /// order is Overtime %, Overtime Total, Total work hours, Expected work hours.
        /// </summary>
        private MailTemplateTableViewModel GetWorktimeDetailsTable(MailPeriod mailPeriod, DashboardViewModel current, DashboardViewModel previous, int? teamId, IGlobalAppSettingsSnapshot settingsSnapshot)
        {
            var actualServerUrl = settingsSnapshot.GetActualServerUrl();
            var displayDecimalSeparator = settingsSnapshot.GetDisplayDecimalSeparator();
            // True selects decimal hours in FormatDuration; false selects h:mm.
            var statTimespanFormat = settingsSnapshot.GetDisplayStatisticsTimeSpanFormat() == TimeSpanFormat.Threetwo;
            var list = new List<MailTemplateTableRowViewModel>();
            var workTotal = new MailTemplateTableRowViewModel
            {
                Title = "Total work hours",
                Current = current.PercentWorkdaysWorked == null ? null : FormatDuration(current.ActualWorkTime, displayDecimalSeparator, statTimespanFormat),
                CurrentUrl = GetTotalHoursUrl(mailPeriod.Current, teamId, actualServerUrl),
                Previous = previous.PercentWorkdaysWorked == null ? null : FormatDuration(previous.ActualWorkTime, displayDecimalSeparator, statTimespanFormat),
                PreviousUrl = GetTotalHoursUrl(mailPeriod.Previous, teamId, actualServerUrl),
                Trend = current.PercentWorkdaysWorked == null || previous.PercentWorkdaysWorked == null ? null : FormatDuration(current.ActualWorkTime - previous.ActualWorkTime, displayDecimalSeparator, statTimespanFormat, true),
                TrendOk = (current.ActualWorkTime - previous.ActualWorkTime) >= 0L,
                Order = 2
            };
            list.Add(workTotal);
            if (settingsSnapshot.GetWorkTimeExpectedWorkHours().Enabled)
            {
                list.AddRange(new[]
                {
                    new MailTemplateTableRowViewModel
                    {
                        // Overtime % is the percentage of expected hours worked minus 100, so 110
                        // gives "+10.0%" and 95 gives "-5.0%". Overtime Total is signed in its
                        // current and previous cells as well as in its trend. For every row here,
                        // a rise or no change counts as ok.
                        Title = "Overtime %",
                        Current = current.PercentWorkdaysWorked == null ? null : (current.PercentHoursWorked == null ? null : FormatDouble(current.PercentHoursWorked - 100, displayDecimalSeparator, true, "%")),
                        CurrentUrl = GetOvertimeUrl(mailPeriod.Current, teamId, actualServerUrl),
                        Previous = previous.PercentWorkdaysWorked == null ? null : (previous.PercentHoursWorked == null ? null : FormatDouble(previous.PercentHoursWorked - 100, displayDecimalSeparator, true, "%")),
                        PreviousUrl = GetOvertimeUrl(mailPeriod.Previous, teamId, actualServerUrl),
                        Trend = current.PercentWorkdaysWorked == null || previous.PercentWorkdaysWorked == null ? null : (current.PercentHoursWorked == null || previous.PercentHoursWorked == null ? null : FormatDouble(current.PercentHoursWorked - previous.PercentHoursWorked, displayDecimalSeparator, true, "%")),
                        TrendOk = current.PercentHoursWorked - previous.PercentHoursWorked >= 0.0,
                        Order = 0
                    },
                    new MailTemplateTableRowViewModel
                    {
                        Title = "Overtime Total",
                        Current = current.PercentWorkdaysWorked == null ? null : FormatDuration(current.Overtime, displayDecimalSeparator, statTimespanFormat, true),
                        CurrentUrl = GetOvertimeUrl(mailPeriod.Current, teamId, actualServerUrl),
                        Previous = previous.PercentWorkdaysWorked == null ? null : FormatDuration(previous.Overtime, displayDecimalSeparator, statTimespanFormat, true),
                        PreviousUrl = GetOvertimeUrl(mailPeriod.Previous, teamId, actualServerUrl),
                        Trend = current.PercentWorkdaysWorked == null || previous.PercentWorkdaysWorked == null ? null : FormatDuration(current.Overtime - previous.Overtime, displayDecimalSeparator, statTimespanFormat, true),
                        TrendOk = current.Overtime - previous.Overtime >= 0L,
                        Order = 1
                    },
                    new MailTemplateTableRowViewModel
                    {
                        Title = "Expected work hours",
                        Current = current.PercentWorkdaysWorked == null ? null : FormatDuration(current.RequiredWorkTime, displayDecimalSeparator, statTimespanFormat),
                        CurrentUrl = GetOvertimeUrl(mailPeriod.Current, teamId, actualServerUrl),
                        Previous = previous.PercentWorkdaysWorked == null ? null : FormatDuration(previous.RequiredWorkTime, displayDecimalSeparator, statTimespanFormat),
                        PreviousUrl = GetOvertimeUrl(mailPeriod.Previous, teamId, actualServerUrl),
                        Trend = current.PercentWorkdaysWorked == null || previous.PercentWorkdaysWorked == null ? null : FormatDuration(current.RequiredWorkTime - previous.RequiredWorkTime, displayDecimalSeparator, statTimespanFormat, true),
                        TrendOk = current.RequiredWorkTime - previous.RequiredWorkTime >= 0L,
                        Order = 3
                    }
                });
            }
            // Table Order 2 places this table after attendance; the row Order values set above
            // only rank rows within this table.
            return new MailTemplateTableViewModel
            {
                Title = "Worktime details",
                TitleUrl = GetOvertimeUrl(mailPeriod.Current, teamId, actualServerUrl),
                Period = GetPeriodName(mailPeriod),
                Rows = (from row in list orderby row.Order select row).ToArray(),
                Order = 2
            };
        }

        /// <summary>
        /// Alert rows count days that broke a work-time rule. multipleUsers adds user counts and
        /// the per-user top-five breakdown.
        /// </summary>
        private MailTemplateTableViewModel GetWorktimeAlertsTable(MailPeriod mailPeriod, DashboardViewModel current, DashboardViewModel previous, int? teamId, bool multipleUsers, IGlobalAppSettingsSnapshot settingsSnapshot)
        {
            var list = new List<MailTemplateTableRowViewModel>();
            var requiredPresence = settingsSnapshot.GetWorkTimeRequiredPresence();
            var expectedWorkHours = settingsSnapshot.GetWorkTimeExpectedWorkHours();
            var dayStartShift = settingsSnapshot.GetDayStartShift();
            var actualServerUrl = settingsSnapshot.GetActualServerUrl();
            var displayDecimalSeparator = settingsSnapshot.GetDisplayDecimalSeparator();
            var statTimespanFormat = settingsSnapshot.GetDisplayStatisticsTimeSpanFormat() == TimeSpanFormat.Threetwo;
            var displayHhmm = settingsSnapshot.GetDisplayHourFormat() == DisplayHourFormat.Everything;
            // Rows are not re-sorted in this table, so they appear in insertion order: worktime
            // less than expected first, then late arrival and early leave.
            if (expectedWorkHours.Enabled)
            {
                // The EXPECTED subtitle is hidden when custom work time can't be updated and a
                // custom list exists. Otherwise it shows the global expected hours formatted like
                // other durations. The cells use the long day form, plus a user count when there
                // are several users, as in "4 days (2 users)". Trends use the short form, such as
                // "+1d", and fewer or equal alert days count as ok.
                list.Add(new MailTemplateTableRowViewModel
                {
                    Title = "Worktime less than expected",
                    Subtitle = !settingsSnapshot.CanUpdateWorkTimeCustomWorkTime() && settingsSnapshot.GetWorkTimeCustomWorkTime().Count != 0 ? null : ("EXPECTED: " + FormatDuration(WorkTimeSettingsExtensions.ExpectedWorkHoursToSeconds(expectedWorkHours.Hours), displayDecimalSeparator, statTimespanFormat)),
                    Current = current.PercentWorkdaysWorked == null ? null : (FormatDays(current.NoOfWorkedLessThanRequiredTimeDays) + (multipleUsers ? " (" + FormatUser(current.NoOfWorkedLessThanRequiredTimeUsers) + ")" : "")),
                    CurrentSubInfo = multipleUsers ? FormatUserNoOfDays(current.WorkedLessThanRequiredTimeDaysByUsers) : null,
                    CurrentUrl = GetOvertimeUrl(mailPeriod.Current, teamId, actualServerUrl),
                    Previous = previous.PercentWorkdaysWorked == null ? null : (FormatDays(previous.NoOfWorkedLessThanRequiredTimeDays) + (multipleUsers ? " (" + FormatUser(previous.NoOfWorkedLessThanRequiredTimeUsers) + ")" : "")),
                    PreviousSubInfo = multipleUsers ? FormatUserNoOfDays(previous.WorkedLessThanRequiredTimeDaysByUsers) : null,
                    PreviousUrl = GetOvertimeUrl(mailPeriod.Previous, teamId, actualServerUrl),
                    Trend = current.PercentWorkdaysWorked == null || previous.PercentWorkdaysWorked == null ? null : FormatDays(current.NoOfWorkedLessThanRequiredTimeDays - previous.NoOfWorkedLessThanRequiredTimeDays, true, true),
                    TrendOk = current.NoOfWorkedLessThanRequiredTimeDays - previous.NoOfWorkedLessThanRequiredTimeDays <= 0,
                    AlignVertical = true
                });
            }
            if (requiredPresence.Enabled)
            {
                list.AddRange(new[]
                {
                    new MailTemplateTableRowViewModel
                    {
                        // Late arrival and early leave show the global required start and end,
                        // shifted by the day start shift the same way the dashboard query shifts
                        // them, in 24-hour or AM/PM form per the setting. They follow the same
                        // subtitle rule and the same fewer-is-ok trend as the row above.
                        Title = "Late arrival",
                        Subtitle = !settingsSnapshot.CanUpdateWorkTimeCustomWorkTime() && settingsSnapshot.GetWorkTimeCustomWorkTime().Count != 0 ? null : ("EXPECTED: " + FormatTime(WorkTimeSettingsExtensions.StartTimeSpanToSecondsWithDayStartShift(requiredPresence.StartTimeOfDay, dayStartShift), displayHhmm)),
                        Current = current.PercentWorkdaysWorked == null ? null : (FormatDays(current.NoOfLateArrivalDays) + (multipleUsers ? " (" + FormatUser(current.NoOfLateArrivalUsers) + ")" : "")),
                        CurrentSubInfo = multipleUsers ? FormatUserNoOfDays(current.LateArrivalDaysByUsers) : null,
                        CurrentUrl = GetOvertimeUrl(mailPeriod.Current, teamId, actualServerUrl),
                        Previous = previous.PercentWorkdaysWorked == null ? null : (FormatDays(previous.NoOfLateArrivalDays) + (multipleUsers ? " (" + FormatUser(previous.NoOfLateArrivalUsers) + ")" : "")),
                        PreviousSubInfo = multipleUsers ? FormatUserNoOfDays(previous.LateArrivalDaysByUsers) : null,
                        PreviousUrl = GetOvertimeUrl(mailPeriod.Previous, teamId, actualServerUrl),
                        Trend = current.PercentWorkdaysWorked == null || previous.PercentWorkdaysWorked == null ? null : FormatDays(current.NoOfLateArrivalDays - previous.NoOfLateArrivalDays, true, true),
                        TrendOk = current.NoOfLateArrivalDays - previous.NoOfLateArrivalDays <= 0,
                        AlignVertical = true
                    },
                    new MailTemplateTableRowViewModel
                    {
                        Title = "Early leave",
                        Subtitle = !settingsSnapshot.CanUpdateWorkTimeCustomWorkTime() && settingsSnapshot.GetWorkTimeCustomWorkTime().Count != 0 ? null : ("EXPECTED: " + FormatTime(WorkTimeSettingsExtensions.EndTimeSpanToSecondsWithDayStartShift(requiredPresence.EndTimeOfDay, dayStartShift), displayHhmm)),
                        Current = current.PercentWorkdaysWorked == null ? null : (FormatDays(current.NoOfEarlyLeaveDays) + (multipleUsers ? " (" + FormatUser(current.NoOfEarlyLeaveUsers) + ")" : "")),
                        CurrentSubInfo = multipleUsers ? FormatUserNoOfDays(current.EarlyLeaveDaysByUsers) : null,
                        CurrentUrl = GetOvertimeUrl(mailPeriod.Current, teamId, actualServerUrl),
                        Previous = previous.PercentWorkdaysWorked == null ? null : (FormatDays(previous.NoOfEarlyLeaveDays) + (multipleUsers ? " (" + FormatUser(previous.NoOfEarlyLeaveUsers) + ")" : "")),
                        PreviousSubInfo = multipleUsers ? FormatUserNoOfDays(previous.EarlyLeaveDaysByUsers) : null,
                        PreviousUrl = GetOvertimeUrl(mailPeriod.Previous, teamId, actualServerUrl),
                        Trend = current.PercentWorkdaysWorked == null || previous.PercentWorkdaysWorked == null ? null : FormatDays(current.NoOfEarlyLeaveDays - previous.NoOfEarlyLeaveDays, true, true),
                        TrendOk = current.NoOfEarlyLeaveDays - previous.NoOfEarlyLeaveDays <= 0,
                        AlignVertical = true
                    }
                });
            }
            // The table title links to the dashboard, while its rows link to the overtime page.
            return new MailTemplateTableViewModel
            {
                Title = "Worktime alerts",
                TitleUrl = GetDashboardUrl(mailPeriod.Current, teamId, settingsSnapshot.GetActualServerUrl()),
                Period = GetPeriodName(mailPeriod),
                Rows = list.ToArray(),
                Order = 3
            };
        }

        /// <summary>
        /// Compares average start, end and time at work, active and away time, and interruptions;
        /// rangeType carries both ranges. Trends call FormatDuration with clockStyle true, so they
        /// are always signed h:mm and statTimespanFormat has no effect on them. Only the active,
        /// away and interruption rows are blanked when PercentWorkdaysWorked is null.
        /// </summary>
        private MailTemplateTableViewModel GetAverageWorkdayTable(MailPeriod rangeType, DashboardViewModel currentDashboard, DashboardViewModel previousDashboard, int? teamId, IGlobalAppSettingsSnapshot settingsSnapshot)
        {
            var actualServerUrl = settingsSnapshot.GetActualServerUrl();
            var displayHhmm = settingsSnapshot.GetDisplayHourFormat() == DisplayHourFormat.Everything;
            var displayDecimalSeparator = settingsSnapshot.GetDisplayDecimalSeparator();
            var statTimespanFormat = settingsSnapshot.GetDisplayStatisticsTimeSpanFormat() == TimeSpanFormat.Threetwo;
            return new MailTemplateTableViewModel
            {
                Title = "Average workday",
                TitleUrl = GetDashboardUrl(rangeType.Current, teamId, actualServerUrl),
                Period = GetPeriodName(rangeType),
                Order = 4,
                Rows = new[]
                {
                    new MailTemplateTableRowViewModel
                    {
                        // Example: average starts of 30600 s and 29700 s show as 08:30 and 08:15
                        // in 24-hour form, with the trend "+0:15". TrendOk is false because a
                        // later start counts as worse, while for end time a later value counts as
                        // ok.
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
        }

        /// <summary>
        /// Names one person per category for each period, with that person's value as a
        /// single-element SubInfo array. TrendEnabled is false and no trend is set.
        /// Null-conditional access means a period without an entry gives a null name and an array
        /// holding null. Durations follow the statistics format, and the earliest and latest rows
        /// use clock times.
        /// </summary>
        private MailTemplateTableViewModel GetTopAchieversTable(MailPeriod mailPeriod, DashboardViewModel current, DashboardViewModel previous, int? teamId, IGlobalAppSettingsSnapshot settingsSnapshot)
        {
            var actualServerUrl = settingsSnapshot.GetActualServerUrl();
            var displayHhmm = settingsSnapshot.GetDisplayHourFormat() == DisplayHourFormat.Everything;
            var displayDecimalSeparator = settingsSnapshot.GetDisplayDecimalSeparator();
            var statTimespanFormat = settingsSnapshot.GetDisplayStatisticsTimeSpanFormat() == TimeSpanFormat.Threetwo;
            return new MailTemplateTableViewModel
            {
                TrendEnabled = false,
                Title = "Top achievers",
                TitleUrl = GetDashboardUrl(mailPeriod.Current, teamId, actualServerUrl),
                Period = GetPeriodName(mailPeriod),
                Order = 5,
                Rows = new[]
                {
                    new MailTemplateTableRowViewModel
                    {
                        Title = "Most on the job",
                        Current = current.MostOnTheJob?.Name,
                        CurrentSubInfo = new[]
                        {
                            FormatDuration(current.MostOnTheJob?.Value, displayDecimalSeparator, statTimespanFormat)
                        },
                        CurrentUrl = GetTotalHoursUrl(mailPeriod.Current, teamId, actualServerUrl),
                        Previous = previous.MostOnTheJob?.Name,
                        PreviousSubInfo = new[]
                        {
                            FormatDuration(previous.MostOnTheJob?.Value, displayDecimalSeparator, statTimespanFormat)
                        },
                        PreviousUrl = GetTotalHoursUrl(mailPeriod.Previous, teamId, actualServerUrl)
                    },
                    new MailTemplateTableRowViewModel
                    {
                        Title = "Least away",
                        Current = current.LeastAway?.Name,
                        CurrentSubInfo = new[]
                        {
                            FormatDuration(current.LeastAway?.Value, displayDecimalSeparator, statTimespanFormat)
                        },
                        CurrentUrl = GetUsageUrl(mailPeriod.Current, teamId, actualServerUrl),
                        Previous = previous.LeastAway?.Name,
                        PreviousSubInfo = new[]
                        {
                            FormatDuration(previous.LeastAway?.Value, displayDecimalSeparator, statTimespanFormat)
                        },
                        PreviousUrl = GetUsageUrl(mailPeriod.Previous, teamId, actualServerUrl)
                    },
                    new MailTemplateTableRowViewModel
                    {
                        Title = "Earliest person",
                        Current = current.EarliestPerson?.Name,
                        CurrentSubInfo = new[]
                        {
                            FormatTime(current.EarliestPerson?.Value, displayHhmm)
                        },
                        CurrentUrl = GetStartEndUrl(mailPeriod.Current, teamId, actualServerUrl),
                        Previous = previous.EarliestPerson?.Name,
                        PreviousSubInfo = new[]
                        {
                            FormatTime(previous.EarliestPerson?.Value, displayHhmm)
                        },
                        PreviousUrl = GetStartEndUrl(mailPeriod.Previous, teamId, actualServerUrl)
                    },
                    new MailTemplateTableRowViewModel
                    {
                        Title = "Latest to go home",
                        Current = current.LatestToGoHome?.Name,
                        CurrentSubInfo = new[]
                        {
                            FormatTime(current.LatestToGoHome?.Value, displayHhmm)
                        },
                        CurrentUrl = GetStartEndUrl(mailPeriod.Current, teamId, actualServerUrl),
                        Previous = previous.LatestToGoHome?.Name,
                        PreviousSubInfo = new[]
                        {
                            FormatTime(previous.LatestToGoHome?.Value, displayHhmm)
                        },
                        PreviousUrl = GetStartEndUrl(mailPeriod.Previous, teamId, actualServerUrl)
                    }
                }
            };
        }
    }
}
