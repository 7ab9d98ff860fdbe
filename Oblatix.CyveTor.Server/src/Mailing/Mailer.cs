/*
 * Builds and sends HTML emails, each rendered from a Razor view: scheduled report mails, manually
 * requested report mails, a test mail and password-setup mails. The scheduled path,
 * SendMailsAsync, first checks global settings and the work calendar. It then derives the overall
 * active-time range and decides, per configured report, which annual, monthly and weekly mails are
 * due from stored last-sent state. It renders those mails, sends the ones whose configured time of
 * day has passed, and writes the updated per-report state back to global settings in one commit.
 * Manual, test and password mails skip the due checks and state tracking, and password mails
 * record a per-user mail error when sending fails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Server.Handlers.WebSite.Analytics;
using Oblatix.CyveTor.Server.Settings;
using Oblatix.CyveTor.Server.Users;
using Oblatix.CyveTor.Server.Web;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.Http;
using Oblatix.CyveTor.Shared.Logging;
using Oblatix.CyveTor.Shared.Reporting.CommonQueries;
using Oblatix.CyveTor.Shared.Reporting.ReportQueries;
using Oblatix.CyveTor.Shared.Reporting.ReportQueries.LastActiveTime;

namespace Oblatix.CyveTor.Server.Mailing
{
    public class Mailer
    {
        private readonly LastActiveTimeReport _lastActiveTimeReport;
        private readonly AnalyticsService _analyticsService;
        private readonly MailTemplateViewModelBuilder _mailTemplateViewModelBuilder;
        private readonly RazorViewToStringRenderer _viewRenderer;
        private readonly RangeServiceProvider _rangeServiceProvider;
        private readonly MailUrlBuilder _mailUrlBuilder;
        private readonly IUserService _userService;
        private readonly IMailSender _mailSender;
        private readonly GlobalAppSettings _globalAppSettings;
        /// <summary>
        /// Assets folder under the file server content folder; the inline logo attached to report
        /// and test mails is read from here.
        /// </summary>
        private readonly string _imagesFolder;

        public Mailer(
            LastActiveTimeReport lastActiveTimeReport,
            AnalyticsService analyticsService,
            MailTemplateViewModelBuilder mailTemplateViewModelBuilder,
            RazorViewToStringRenderer viewRenderer,
            RangeServiceProvider rangeServiceProvider,
            MailUrlBuilder mailUrlBuilder,
            IUserService userService,
            IMailSender mailSender,
            GlobalAppSettings globalAppSettings)
        {
            _lastActiveTimeReport = lastActiveTimeReport;
            _analyticsService = analyticsService;
            _mailTemplateViewModelBuilder = mailTemplateViewModelBuilder;
            _viewRenderer = viewRenderer;
            _rangeServiceProvider = rangeServiceProvider;
            _mailUrlBuilder = mailUrlBuilder;
            _userService = userService;
            _mailSender = mailSender;
            _globalAppSettings = globalAppSettings;
            _imagesFolder = Path.Combine(FileServer.ContentFolder, "assets");
        }

        #region AttachmentMethods

        /// <summary>
        /// Iterator that yields a single inline PNG whose content ID "logo" lets the rendered HTML
        /// refer to it; each enumeration creates a new Attachment object.
        /// </summary>
        private IEnumerable<Attachment> GetAttachments()
        {
            yield return new Attachment
            {
                ContentId = "logo",
                ContentType = MediaTypes.ImagePng,
                FileName = Path.Combine(_imagesFolder, "logo64-with-border.png"),
                IsInline = true
            };

        }
        #endregion

        #region DateRangeReadMethods

        /// <summary>
        /// Returns the earliest first-active day and the latest last-active day over all rows of
        /// the day-grouped last-active-time report. Returns null when the report is empty, when no
        /// row has a first time, or when no row has a last time.
        /// </summary>
        private async Task<Tuple<Date, Date>?> GetActiveTimeRangeAsync(CancellationToken cancellationToken)
        {
            var reportTypes = _analyticsService.GetActiveTimeReportGroupTypes();
            var query = await _analyticsService
                .CreateReportQueryAsync(reportTypes, null, null, cancellationToken, false)
                .ConfigureAwait(false);

            var getLastActiveTimeQuery = _analyticsService.CreateGetLastActiveTimeQuery(GroupByUnit.Day, query);

            var result = await _lastActiveTimeReport.GetAsync(getLastActiveTimeQuery, cancellationToken).ConfigureAwait(false);
            if (result == null || result.Length == 0)
            {
                return null;
            }

            // Rows missing a timestamp are filtered separately for each end, so the start and end
            // of the range may come from different rows.
            var firstActiveTimes = result.Where(a => a.FirstActiveTime.HasValue).Select(a => a.FirstActiveTime!.Value).ToArray();
            var lastActiveTimes = result.Where(a => a.LastActiveTime.HasValue).Select(a => a.LastActiveTime!.Value).ToArray();
            if (!firstActiveTimes.Any() || !lastActiveTimes.Any()) {
                return null;
            }

            return Tuple.Create(new Date(firstActiveTimes.Min()), new Date(lastActiveTimes.Max()));
        }
        #endregion

        #region ReportGenerationAndSendingMethods
        /// <summary>
        /// An annual mail is due when it is selected, no yearly send is recorded in the current
        /// calendar year, and activity starts in the previous year or earlier. Example: today in
        /// 2025 with first activity on 2024-11-03 and the last yearly send in 2024 gives true; a
        /// send already recorded in 2025 gives false.
        /// </summary>
        private bool ShouldSendAnnualMail(EmailReportState? state, bool isYearlySelected, Tuple<Date,Date>? activeTimeRange)
        {
            if (!isYearlySelected)
            {
                return false;
            }

            // A null state or a missing YearlyLastSent counts as never sent.
            var lastSentEnoughTimeAgo = state?.YearlyLastSent.HasValue != true || state!.YearlyLastSent!.Value.Year < Date.Today.Year;
            var lastPeriodYear = Date.Today.Year - 1;
            var hasDataForLastYear = activeTimeRange != null && activeTimeRange.Item1.Year <= lastPeriodYear;
            return hasDataForLastYear && lastSentEnoughTimeAgo;
        }

        /// <summary>
        /// A monthly mail is due when the last send fell in an earlier calendar month and activity
        /// began before the first of the current month. Example: today 2025-03-10, last sent
        /// 2025-02-01 (month start Feb 1 &lt; Mar 1), first active 2025-02-20 gives true; first
        /// activity on 2025-03-02 gives false because there is no earlier month of data.
        /// </summary>
        private bool ShouldSendMonthlyMail(EmailReportState? state, bool isMonthlySelected, Tuple<Date,Date>? activeTimeRange)
        {
            if (!isMonthlySelected)
            {
                return false;
            }
            var today = DateTime.Now;

            var lastSentEnoughTimeAgo = state?.MonthlyLastSent.HasValue != true ||
                                        SharedDateTimeHelper.GetMonthFirstDate(state!.MonthlyLastSent!.Value) <
                                        SharedDateTimeHelper.GetMonthFirstDate(today);
            var lastPeriodMonthFirstDate = new Date(today.Year, today.Month, 1);
            var hasDataForLastMonth = activeTimeRange != null && activeTimeRange.Item1 < lastPeriodMonthFirstDate;
            return hasDataForLastMonth && lastSentEnoughTimeAgo;
        }

        /// <summary>
        /// A weekly mail is due when the week containing today starts later than the week of the
        /// last send, and activity began in an earlier year or an earlier week. Weeks start on the
        /// configured first day of the week. Example with Monday: today Wed 2025-03-12 starts its
        /// week on 03-10; a last send on 2025-03-03 has week start 03-03, so the mail is due.
        /// </summary>
        private bool ShouldSendWeeklyMail(EmailReportState? state, bool isWeeklySelected, Tuple<Date, Date>? activeTimeRange, DayOfWeek firstDayOfWeek)
        {
            if (!isWeeklySelected)
            {
                return false;
            }

            var thisWeekStartDate = Date.Today.WeekStartDate(firstDayOfWeek);
            // A last-sent value in a later year than today also blocks sending, even when its week
            // start is earlier.
            var lastSendEnoughTimeAgo = state?.WeeklyLastSent.HasValue != true ||
                                            (thisWeekStartDate > new Date(state!.WeeklyLastSent!.Value)
                                                             .WeekStartDate(firstDayOfWeek) && Date.Today.Year >= state!.WeeklyLastSent!.Value.Year);
            var hasDataForLastWeek = activeTimeRange != null &&
                                                    (activeTimeRange.Item1.Year < Date.Today.Year ||
                                                     activeTimeRange.Item1.WeekStartDate(firstDayOfWeek) < Date.Today.WeekStartDate(firstDayOfWeek));
            return lastSendEnoughTimeAgo && hasDataForLastWeek;
        }
        
        /// <summary>
        /// Renders the view named by the model's TemplateName with the model itself and returns an
        /// array holding exactly one mail, which carries the logo attachment.
        /// </summary>
        private Mail[] GenerateMailMessages(string fromEmail, string? fromDisplayName, string[] recipientEmails, IMailTemplateViewModel template)
        {
            var mailBody = _viewRenderer.RenderViewToString(template.TemplateName, template);
            return new[] { CreateMail(fromEmail, fromDisplayName, recipientEmails, template.Subject, mailBody, GetAttachments()) };
        }

        /// <summary>
        /// The sender display name falls back to the address itself when it is null or empty. Each
        /// recipient string becomes a MailAddress, so a malformed address throws here before
        /// anything is sent.
        /// </summary>
        private Mail CreateMail(string fromEmail, string? fromDisplayName, string[] recipientEmails, string? subject, string htmlContent, IEnumerable<Attachment> attachments)
        {
            var mail = new Mail
            {
                From = new MailAddress(fromEmail, string.IsNullOrEmpty(fromDisplayName) ? fromEmail : fromDisplayName)
            };
            recipientEmails.Each(s => mail.To.Add(new MailAddress(s)));
            mail.Subject = subject;
            mail.HtmlContent = htmlContent;
            // Password mails pass null, so the null-conditional call leaves them without
            // attachments.
            attachments?.Each(t => mail.Attachments.Add(t));

            return mail;
        }

        /// <summary>
        /// Scheduled sending is blocked in demo mode, when no email settings exist, when no reports
        /// are configured, or when the range service marks the current day as work-free.
        /// </summary>
        private bool CanSend(RangeService rangeService)
        {
            var snapshot = _globalAppSettings.GetSnapshot();
            if (snapshot.DemoEnabled())
            {
                return false;
            }
                
            if (snapshot.GetEmail() == null)
            {
                return false;
            }

            if (!snapshot.GetEmailReportingReports().Any())
            {
                return false;
            }

            if (rangeService.IsWorkFreeDay(DateTime.Now))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Entry point for scheduled report mails; the gate is checked before any report data is
        /// read or any view is rendered.
        /// </summary>
        public async Task SendMailsAsync(CancellationToken cancellationToken)
        {
            var rangeService = await _rangeServiceProvider.CreateAsync(cancellationToken).ConfigureAwait(false);
            if (!CanSend(rangeService))
            {
                return;
            }

            var currentSnapshot = _globalAppSettings.GetSnapshot();
            var states = currentSnapshot.GetEmailReportingStateReports().ToList();
            var activeTimeRange = await GetActiveTimeRangeAsync(cancellationToken).ConfigureAwait(false);
            bool atLeastOnelastSavedChanged = false;

            // All due mails are rendered before any is sent, including those whose time of day has
            // not arrived; those are skipped below and, with their state unchanged, are considered
            // again on a later call.
            var mailMessagesWithMailReports = await GenerateMailMessagesWithMailReportAsync(activeTimeRange, cancellationToken).ConfigureAwait(false);

            Dictionary<string, EmailReportState> statesWithSameId = new Dictionary<string, EmailReportState>();
            foreach (var mailWithReport in mailMessagesWithMailReports)
            {
                var sendingTime = mailWithReport.Item2.TimeOfDay;
                // Compares the current time with the report's configured time truncated to whole
                // minutes; a setting of 08:30:45 allows sending from 08:30:00.
                if (DateTime.Now.TimeOfDay < new TimeSpan(sendingTime.Hours, sendingTime.Minutes, 0))
                {
                    continue;
                }

                // A MailSendException is logged, and the mail counts as unsent only when no
                // recipient received it. Partial delivery counts as sent, so it is not repeated
                // for everyone. Any other exception propagates and ends the loop before any state
                // is saved.
                try
                {
                    await _mailSender.SendAsync(mailWithReport.Item1, false, cancellationToken).ConfigureAwait(false);
                }
                catch (MailSendException e)
                {
                    ApplicationLog.WriteError(e);
                    if (!e.SuccessfullySentTo.Any())
                    {
                        continue;
                    }
                }

                // One state object per report Id collects every type sent this run, starting from
                // the stored state or a fresh one, so annual, monthly and weekly sends of one
                // report update the same object.
                if (!statesWithSameId.ContainsKey(mailWithReport.Item2.Id))
                {
                    statesWithSameId.Add(mailWithReport.Item2.Id, mailWithReport.Item3 ?? new EmailReportState { Id = mailWithReport.Item2.Id });
                }

                // The stamp is the moment of sending, which the Should* checks compare against the
                // current period on later runs.
                SetMailReportSettingLastSavedDate(statesWithSameId[mailWithReport.Item2.Id], mailWithReport.Item4, DateTime.Now);

                atLeastOnelastSavedChanged = true;
            }
            //something has been sent
            if (atLeastOnelastSavedChanged)
            {
                // The stored entries whose Ids match the collected states are removed and replaced
                // by the collected objects. SingleOrDefault throws if stored states share an Id
                // and yields null for reports that had no stored state.
                var condensedList = statesWithSameId.Values.Select(a => states.SingleOrDefault(c => c.Id == a.Id));
                states.RemoveRange(condensedList);
                states.AddRange(statesWithSameId.Values);
                // The caller's token is not used, so once mails have gone out the state save is
                // not cancelled with it.
                using (var updater = await _globalAppSettings.GetUpdaterForGlobalScopeAsync(CancellationToken.None))
                {
                    updater.SetEmailReportingStateReports(states.ToArray());
                    await updater.CommitAsync(CancellationToken.None);
                }
            }
        }
        
        
        private string GetFromMailAddressFromSettings()
        {
            var snapshot = _globalAppSettings.GetSnapshot();
            // With the custom SMTP provider the configured From address is used, otherwise the
            // account username; an empty value falls back to a fixed no-reply address.
            var username = snapshot.GetEmailSmtpProviderId() == PredefinedSmtpProviderDic.Custom ? snapshot.GetEmailFromAddress() : snapshot.GetEmailUsername();
            return string.IsNullOrEmpty(username) ? "noreply@mailer.example" : username;
        }

        /// <summary>
        /// For each configured report, finds its stored state by Id (this throws on duplicate Ids)
        /// and computes the due types. It builds one model per type, with a TeamId of 0 passed as
        /// null, and pairs each mail with its report, its possibly null state and its type. One
        /// timestamp is used for every model.
        /// </summary>
        private async Task<Tuple<Mail, EmailReport, EmailReportState, MailReportType>[]> GenerateMailMessagesWithMailReportAsync(Tuple<Date, Date>? activeTimeRange, CancellationToken cancellationToken)
        {
            var currentDate = DateTime.Now;
            var generatedMailMessagesWithMailReport = new List<Tuple<Mail, EmailReport, EmailReportState, MailReportType>>();
            var snapshot = _globalAppSettings.GetSnapshot();
            var currentFirstDayOfWeek = snapshot.GetGeneralFirstDayOfWeek();
            var fromDisplayName = snapshot.GetEmailFromDisplayName();
            
            var emailReports = snapshot.GetEmailReportingReports();
            var states = snapshot.GetEmailReportingStateReports();
            foreach (var emailReport in emailReports)
            {
                var emailStateWithSameId = states.SingleOrDefault(a => a.Id == emailReport.Id);
                foreach (var rt in GetReportTypes(emailStateWithSameId, emailReport, activeTimeRange, currentFirstDayOfWeek))
                {
                    var model = await _mailTemplateViewModelBuilder.BuildAsync(currentDate, rt, emailReport.TeamId == 0 ? null : emailReport.TeamId, false, emailReport.Subject, cancellationToken).ConfigureAwait(false);
                    // The sender address is re-read from a fresh settings snapshot for each report
                    // type, while the display name comes from the snapshot taken above.
                    var mailMessages = GenerateMailMessages(GetFromMailAddressFromSettings(), fromDisplayName, emailReport.Recipients, model).Select(a => Tuple.Create(a, emailReport, emailStateWithSameId, rt));
                    generatedMailMessagesWithMailReport.AddRange(mailMessages);
                }
            }

            return generatedMailMessagesWithMailReport.ToArray();
        }

        /// <summary>
        /// Collects due types in the order annual, monthly, weekly; one report can receive all
        /// three in a single run.
        /// </summary>
        private MailReportType[] GetReportTypes(EmailReportState? state, EmailReport report, Tuple<Date,Date>? activeTimeRange, DayOfWeek firstDayOfWeek)
        {
            var reportTypes = new List<MailReportType>();
            if (ShouldSendAnnualMail(state, report.IsYearlySelected, activeTimeRange))
            {
                reportTypes.Add(MailReportType.Annual);
            }

            if (ShouldSendMonthlyMail(state, report.IsMonthlySelected, activeTimeRange))
            {
                reportTypes.Add(MailReportType.Monthly);
            }

            if (ShouldSendWeeklyMail(state, report.IsWeeklySelected, activeTimeRange, firstDayOfWeek))
            {
                reportTypes.Add(MailReportType.Weekly);
            }
            return reportTypes.ToArray();
        }

        /// <summary>
        /// Sends the requested report types immediately to the newline-separated recipients. There
        /// are no due checks, no time-of-day check and no state update, and send failures propagate
        /// to the caller.
        /// </summary>
        public async Task SendMailAsync(DateTime currentDate, string recipients, int? teamId, bool forceCurrentPeriod, string subjectTemplate, CancellationToken cancellationToken, params MailReportType[] reportTypes)
        {
            var fromDisplayName = _globalAppSettings.GetSnapshot().GetEmailFromDisplayName();
            foreach (var reportType in reportTypes)
            {
                var model = await _mailTemplateViewModelBuilder.BuildAsync(currentDate, reportType, teamId, forceCurrentPeriod, subjectTemplate, cancellationToken).ConfigureAwait(false);
                var mailMessages = GenerateMailMessages(GetFromMailAddressFromSettings(), fromDisplayName, recipients.SplitIntoLines(), model);
                foreach (var message in mailMessages)
                {
                    await _mailSender.SendAsync(message, true, cancellationToken).ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// Sends a fixed test template containing the server URL, with no report data, to the
        /// newline-separated recipients.
        /// </summary>
        public async Task SendTestMailAsync(string recipients, CancellationToken cancellationToken)
        {
            var model = new MailTestTemplateViewModel
            {
                ServerUrl = _mailUrlBuilder.GetServerUrl(),
                Subject = "Cyvetor Server test email"
            };

            var mailMessages = GenerateMailMessages(GetFromMailAddressFromSettings(), _globalAppSettings.GetSnapshot().GetEmailFromDisplayName(), recipients.SplitIntoLines(), model);
            foreach (var message in mailMessages)
            {
                await _mailSender.SendAsync(message, true, cancellationToken).ConfigureAwait(false);
            }
        }
        #endregion
        #region password set functionality
        
        /// <summary>
        /// Activation uses template type 0, and because no URL type is given, the URL also uses
        /// type 0.
        /// </summary>
        public async Task SendActivationMailAsync(int userId, string recipient, string lockSecret, CancellationToken cancellationToken)
        {
            await SendPasswordSetMailAsync(userId, recipient, lockSecret, "CyveTor Server - Complete user registration", 0, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// No user Id is passed, so a failure is only logged and no per-user mail error is
        /// recorded.
        /// </summary>
        public async Task SendPasswordResetMailForForgottenPasswordAsync(string recipient, string passwordResetSecret, CancellationToken cancellationToken)
        {
            await SendPasswordSetMailAsync(null, recipient, passwordResetSecret, "CyveTor Server - Password reset", 1, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Passes template type 1 with URL type 0, whereas the forgotten-password mail uses 1 for
        /// both.
        /// </summary>
        public async Task SendPasswordResetMailForLockedUserAsync(int userId, string recipient, string lockSecret, CancellationToken cancellationToken)
        {
            await SendPasswordSetMailAsync(userId, recipient, lockSecret, "CyveTor Server - Password reset", 1, cancellationToken, 0).ConfigureAwait(false);
        }

        /// <summary>
        /// When no URL type is given it defaults to the template type. The mail has no attachments,
        /// so the password template gets no inline logo.
        /// </summary>
        private async Task SendPasswordSetMailAsync(int? userId, string recipient, string secret, string subject, int passwordSetMailTemplateType, CancellationToken cancellationToken, int? passwordSetUrlType = null)
        {
            var mailModel = new MailSetPasswordTemplateViewModel
            {
                SetPasswordUrl = _mailUrlBuilder.GetSetPasswordUrl(secret, passwordSetUrlType ?? passwordSetMailTemplateType),
                Subject = subject,
                SetPasswordType = passwordSetMailTemplateType
            };

            var content = _viewRenderer.RenderViewToString(mailModel.TemplateName, mailModel);

            var mail = CreateMail(GetFromMailAddressFromSettings(), _globalAppSettings.GetSnapshot().GetEmailFromDisplayName(), new[] {recipient}, mailModel.Subject, content, null);

            await SendActivationMailWithErrorHandlingAsync(userId, mail, cancellationToken).ConfigureAwait(false);
        }

        #endregion

        /// <summary>
        /// On success, a known user's mail error is cleared by setting it to null. Any exception is
        /// logged and swallowed; for a known user, the mail subject is stored as the error, and
        /// without a user the failure is only logged.
        /// </summary>
        private async Task SendActivationMailWithErrorHandlingAsync(int? userId, Mail mail, CancellationToken cancellationToken)
        {
            try
            {
                await _mailSender.SendAsync(mail, true, cancellationToken).ConfigureAwait(false);
                if (userId.HasValue)
                {
                    await _userService.SetMailErrorAsync(userId.Value, null, cancellationToken).ConfigureAwait(false);
                }
            }
            catch (Exception e)
            {
                ApplicationLog.WriteError(e);
                if (!userId.HasValue)
                {
                    return;
                }

                await _userService.SetMailErrorAsync(userId.Value, mail.Subject, cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Records the send time in the field that matches the report type; any other type leaves
        /// the state unchanged.
        /// </summary>
        private void SetMailReportSettingLastSavedDate(EmailReportState state, MailReportType reportType, DateTime lastSendDate)
        {
            switch (reportType)
            {
                case MailReportType.Weekly: state.WeeklyLastSent = lastSendDate; break;
                case MailReportType.Monthly: state.MonthlyLastSent = lastSendDate; break;
                case MailReportType.Annual: state.YearlyLastSent = lastSendDate; break;
            }
        }
    }
}
