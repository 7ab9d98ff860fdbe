/*
 * Maps between the flat ServerSettings object of the settings page and the keyed global app
 * settings. GetAsync reads the global snapshot once into _cached and hands out a new
 * ServerSettings built from it. Any change to the global settings fires the subscription that
 * clears _cached, so the next GetAsync reads again. SaveAsync writes every field back through one
 * updater and a single commit.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.DayStartShift;
using Oblatix.CyveTor.Shared.Display;

namespace Oblatix.CyveTor.Server.Settings
{
    /// <summary>
    /// The server settings as one ServerSettings object over the global settings; the last one
    /// read is kept until the settings change.
    /// </summary>
    public class ServerSettingsService : IServerSettingsService, ICacheThings
    {
        private readonly GlobalAppSettings _globalAppSettings;
        /// <summary>
        /// Null until the first read and after each settings change; GetAsync fills it lazily.
        /// </summary>
        private ServerSettings _cached;

        public ServerSettingsService(GlobalAppSettings globalAppSettings)
        {
            _globalAppSettings = globalAppSettings;
            _globalAppSettings.Subscribe(_ => ClearCache());
        }

        public Task<ServerSettings> GetAsync(CancellationToken cancellationToken)
        {
            // Callers get a new ServerSettings object, not _cached itself.
            return Task.FromResult(new ServerSettings(_cached ??= Read(_globalAppSettings.GetSnapshotForGlobalScope())));
        }

        public async Task SaveAsync(ServerSettings settings, CancellationToken cancellationToken)
        {
            // Every field below is set on this one updater and committed once at the end.
            using var updater = await _globalAppSettings.GetUpdaterForGlobalScopeAsync(cancellationToken);
            updater.Set("general.serverUrl", settings.ServerUrl);
            updater.Set("display.dayStartShift", settings.ShiftDayStart);
            updater.Set("general.firstDayOfWeek", settings.FirstDayOfWeek);
            // The bool maps to Hour24 or Hour12; Read turns it back to true only for Hour24.
            updater.Set("display.hourFormat", settings.HourFormat24 ? DisplayHourFormat.Hour24 : DisplayHourFormat.Hour12);
            updater.Set("display.decimalSeparator", settings.DecimalSeparator);
            updater.Set("display.dateFormat", settings.DateFormat);
            // True stores TimeSpanFormat.Hour and false stores ColonHourMinuteSecond; Read treats
            // any format other than Hour as false.
            updater.Set("display.statisticsTimeSpanFormat", settings.UseDecimalHourFormat ? TimeSpanFormat.Hour : TimeSpanFormat.ColonHourMinuteSecond);
            // The flat enabled-and-hours pair goes into one ExpectedWorkHoursSettings object; the
            // required presence fields on the next line are packed the same way.
            updater.SetWorkTimeExpectedWorkHours(new ExpectedWorkHoursSettings { Enabled = settings.ExpectedUserWorkHoursEnabled, Hours = settings.ExpectedUserWorkHours });
            updater.SetWorkTimeRequiredPresence(new RequiredPresenceSettings { Enabled = settings.RequiredPresenceEnabled, StartTimeOfDay = settings.RequiredPresenceFrom, EndTimeOfDay = settings.RequiredPresenceTo });
            updater.Set("general.minRepublishTime", settings.MinRepublishTime);
            updater.Set("permissions.defaultServerRoleId", settings.DefaultRoleId);
            updater.SetWorkTimeActiveTime(settings.ActiveTimeSettings);
            updater.SetWorkTimeCustomWorkTime(settings.CustomWorkTimeSettings);
            updater.Set("general.customCategoriesEnabled", settings.CustomCategoriesEnabled);
            updater.Set("passwordPolicy.minLength", settings.MinPasswordLength);
            updater.Set("passwordPolicy.minCharacterGroups", settings.MinPasswordCharacterGroups);
            updater.Set("screenshots", settings.Screenshots);

            var mailing = settings.MailingSettings;
            // The mailing fields are renamed on the way: PredefinedSmtpProviderId becomes
            // SmtpProviderId, FromMailAddress becomes FromAddress and FromMail becomes
            // FromDisplayName.
            updater.SetEmail(new EmailSettings
            {
                SmtpProviderId = mailing.PredefinedSmtpProviderId, HostName = mailing.HostName, Port = mailing.Port, SslEnabled = mailing.SslEnabled,
                AuthEnabled = mailing.AuthEnabled, Username = mailing.Username, Password = mailing.Password, FromAddress = mailing.FromMailAddress, FromDisplayName = mailing.FromMail
            });
            // ToSaveFormat yields a pair per report: Item1 goes to the reports list and Item2 to
            // the separate report state list, both in the order of MailReports.
            var reports = mailing.MailReports.Select(MailReportSettingsHelper.ToSaveFormat).ToArray();
            updater.SetEmailReportingReports(reports.Select(i => i.Item1).ToArray());
            updater.SetEmailReportingStateReports(reports.Select(i => i.Item2).ToArray());
            await updater.CommitAsync(cancellationToken);
        }

        /// <summary>
        /// Also called by the settings subscription, so the next GetAsync reads the snapshot again.
        /// </summary>
        public void ClearCache() => _cached = null;

        private static ServerSettings Read(IGlobalAppSettingsSnapshot snapshot)
        {
            var expectedWorkHours = snapshot.GetWorkTimeExpectedWorkHours();
            var requiredPresence = snapshot.GetWorkTimeRequiredPresence();
            // Read raw for the field values below; whether mailing counts as enabled is decided
            // separately, by GetEmail() being non-null.
            var email = snapshot.Get<EmailSettings>("email");
            var states = snapshot.GetEmailReportingStateReports();
            // Missing mail strings become empty strings, and missing screenshot settings become a
            // default object. Each report is paired with the single state that has the same Id, or
            // with a new state holding only that Id and no send times. SingleOrDefault throws if
            // two states share an Id.
            return new ServerSettings
            {
                ServerUrl = snapshot.Get<string>("general.serverUrl"),
                ShiftDayStart = snapshot.GetDayStartShift(),
                FirstDayOfWeek = snapshot.GetGeneralFirstDayOfWeek(),
                HourFormat24 = snapshot.GetDisplayHourFormat() == DisplayHourFormat.Hour24,
                DecimalSeparator = snapshot.GetDisplayDecimalSeparator(),
                DateFormat = snapshot.GetDisplayDateFormat(),
                UseDecimalHourFormat = snapshot.GetDisplayStatisticsTimeSpanFormat() == TimeSpanFormat.Hour,
                ExpectedUserWorkHoursEnabled = expectedWorkHours.Enabled,
                ExpectedUserWorkHours = expectedWorkHours.Hours,
                RequiredPresenceEnabled = requiredPresence.Enabled,
                RequiredPresenceFrom = requiredPresence.StartTimeOfDay,
                RequiredPresenceTo = requiredPresence.EndTimeOfDay,
                MinRepublishTime = snapshot.GetGeneralMinRepublishTime(),
                DefaultRoleId = snapshot.GetPermissionsDefaultServerRoleId(),
                ActiveTimeSettings = snapshot.GetWorkTimeActiveTime(),
                CustomWorkTimeSettings = snapshot.GetWorkTimeCustomWorkTime(),
                CustomCategoriesEnabled = snapshot.GetGeneralCustomCategoriesEnabled(),
                MinPasswordLength = snapshot.GetPasswordPolicyMinLength(),
                MinPasswordCharacterGroups = snapshot.GetPasswordPolicyMinCharacterGroups(),
                Screenshots = snapshot.Get<ServerScreenshotsSettings>("screenshots") ?? new ServerScreenshotsSettings(),
                MailingSettings = new ServerMailingSettings
                {
                    MailingEnabled = snapshot.GetEmail() != null,
                    PredefinedSmtpProviderId = email.SmtpProviderId, HostName = email.HostName ?? "", Port = email.Port, SslEnabled = email.SslEnabled,
                    AuthEnabled = email.AuthEnabled, Username = email.Username ?? "", Password = email.Password ?? "", FromMailAddress = email.FromAddress ?? "", FromMail = email.FromDisplayName ?? "",
                    MailReports = snapshot.GetEmailReportingReports()
                        .Select(r => MailReportSettingsHelper.ToServerMailReportSettings(r, states.SingleOrDefault(s => s.Id == r.Id) ?? new EmailReportState { Id = r.Id }))
                        .ToList()
                }
            };
        }
    }
}
