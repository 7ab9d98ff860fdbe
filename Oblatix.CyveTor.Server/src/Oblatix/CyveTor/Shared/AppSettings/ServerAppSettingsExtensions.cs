using System;
using System.Collections.Generic;
using Oblatix.CyveTor.Server.Settings;
using Oblatix.CyveTor.Shared.Display;

namespace Oblatix.CyveTor.Shared.AppSettings
{
    /// <summary>
    /// The server's settings by name, over the dotted keys that ServerAppSettingsDefaults fills.
    /// </summary>
    public static class ServerAppSettingsExtensions
    {
        /// <summary>
        /// Null when unset, with no empty value supplied.
        /// </summary>
        public static RequiredPresenceSettings GetWorkTimeRequiredPresence(this IGlobalAppSettingsSnapshot snapshot) => snapshot.Get<RequiredPresenceSettings>("workTime.requiredPresence");

        /// <summary>
        /// Changes only the updater's pending values. Nothing is saved until CommitAsync.
        /// </summary>
        public static void SetWorkTimeRequiredPresence(this IGlobalAppSettingsUpdater updater, RequiredPresenceSettings value) => updater.Set("workTime.requiredPresence", value);

        public static ExpectedWorkHoursSettings GetWorkTimeExpectedWorkHours(this IGlobalAppSettingsSnapshot snapshot) => snapshot.Get<ExpectedWorkHoursSettings>("workTime.expectedWorkHours");

        public static void SetWorkTimeExpectedWorkHours(this IGlobalAppSettingsUpdater updater, ExpectedWorkHoursSettings value) => updater.Set("workTime.expectedWorkHours", value);

        /// <summary>
        /// Never null: a missing list reads as empty.
        /// </summary>
        public static List<CustomWorkTimeSettings> GetWorkTimeCustomWorkTime(this IGlobalAppSettingsSnapshot snapshot) => snapshot.Get<List<CustomWorkTimeSettings>>("workTime.custom") ?? new List<CustomWorkTimeSettings>();

        /// <summary>
        /// Replaces the whole list at this scope.
        /// </summary>
        public static void SetWorkTimeCustomWorkTime(this IGlobalAppSettingsUpdater updater, List<CustomWorkTimeSettings> value) => updater.Set("workTime.custom", value);

        /// <summary>
        /// Whether per-user work times may be edited ("workTime.customEditable").
        /// </summary>
        public static bool CanUpdateWorkTimeCustomWorkTime(this IGlobalAppSettingsSnapshot snapshot) => snapshot.Get<bool>("workTime.customEditable");

        /// <summary>
        /// Never null: a missing value reads as a new ServerActiveTimeSettings.
        /// </summary>
        public static ServerActiveTimeSettings GetWorkTimeActiveTime(this IGlobalAppSettingsSnapshot snapshot) => snapshot.Get<ServerActiveTimeSettings>("workTime.activeTime") ?? new ServerActiveTimeSettings();

        public static void SetWorkTimeActiveTime(this IGlobalAppSettingsUpdater updater, ServerActiveTimeSettings value) => updater.Set("workTime.activeTime", value);

        /// <summary>
        /// A missing value reads as Sunday, the zero of DayOfWeek.
        /// </summary>
        public static DayOfWeek GetGeneralFirstDayOfWeek(this IGlobalAppSettingsSnapshot snapshot) => snapshot.Get<DayOfWeek>("general.firstDayOfWeek");

        public static bool GetGeneralCustomCategoriesEnabled(this IGlobalAppSettingsSnapshot snapshot) => snapshot.Get<bool>("general.customCategoriesEnabled");

        /// <summary>
        /// A missing value reads as TimeSpan.Zero.
        /// </summary>
        public static TimeSpan GetGeneralMinRepublishTime(this IGlobalAppSettingsSnapshot snapshot) => snapshot.Get<TimeSpan>("general.minRepublishTime");

        /// <summary>
        /// The address the server is reached at from outside ("general.serverUrl"), else the one
        /// it listens on.
        /// </summary>
        public static string GetActualServerUrl(this IGlobalAppSettingsSnapshot snapshot) => snapshot.Get<string>("general.serverUrl") ?? snapshot.GetWebUrl();

        /// <summary>
        /// A missing value reads as the zero member of the enum.
        /// </summary>
        public static DisplayHourFormat GetDisplayHourFormat(this IGlobalAppSettingsSnapshot snapshot) => snapshot.Get<DisplayHourFormat>("display.hourFormat");

        public static string GetDisplayDecimalSeparator(this IGlobalAppSettingsSnapshot snapshot) => snapshot.Get<string>("display.decimalSeparator");

        public static string GetDisplayDateFormat(this IGlobalAppSettingsSnapshot snapshot) => snapshot.Get<string>("display.dateFormat");

        public static TimeSpanFormat GetDisplayStatisticsTimeSpanFormat(this IGlobalAppSettingsSnapshot snapshot) => snapshot.Get<TimeSpanFormat>("display.statisticsTimeSpanFormat");

        /// <summary>
        /// A missing value reads as 0.
        /// </summary>
        public static int GetPasswordPolicyMinLength(this IGlobalAppSettingsSnapshot snapshot) => snapshot.Get<int>("passwordPolicy.minLength");

        /// <summary>
        /// A missing value reads as 0.
        /// </summary>
        public static int GetPasswordPolicyMinCharacterGroups(this IGlobalAppSettingsSnapshot snapshot) => snapshot.Get<int>("passwordPolicy.minCharacterGroups");

        /// <summary>
        /// A missing value reads as 0.
        /// </summary>
        public static int GetPermissionsDefaultServerRoleId(this IGlobalAppSettingsSnapshot snapshot) => snapshot.Get<int>("permissions.defaultServerRoleId");

        /// <summary>
        /// The mail server settings; null while no mail server host is set.
        /// </summary>
        public static EmailSettings GetEmail(this IGlobalAppSettingsSnapshot snapshot) =>
            string.IsNullOrEmpty(snapshot.Get<string>("email.hostName")) ? null : snapshot.Get<EmailSettings>("email");

        /// <summary>
        /// Replaces the whole "email" object at this scope. An empty host name makes GetEmail
        /// return null, and SmtpMailSender then refuses to send.
        /// </summary>
        public static void SetEmail(this IGlobalAppSettingsUpdater updater, EmailSettings value) => updater.Set("email", value);

        /// <summary>
        /// A missing value reads as 0.
        /// </summary>
        public static int GetEmailSmtpProviderId(this IGlobalAppSettingsSnapshot snapshot) => snapshot.Get<int>("email.smtpProviderId");

        public static string GetEmailFromAddress(this IGlobalAppSettingsSnapshot snapshot) => snapshot.Get<string>("email.fromAddress");

        public static string GetEmailUsername(this IGlobalAppSettingsSnapshot snapshot) => snapshot.Get<string>("email.username");

        public static string GetEmailFromDisplayName(this IGlobalAppSettingsSnapshot snapshot) => snapshot.Get<string>("email.fromDisplayName");

        /// <summary>
        /// Never null: a missing value reads as an empty array.
        /// </summary>
        public static EmailReport[] GetEmailReportingReports(this IGlobalAppSettingsSnapshot snapshot) => snapshot.Get<EmailReport[]>("emailReporting.reports") ?? new EmailReport[0];

        public static void SetEmailReportingReports(this IGlobalAppSettingsUpdater updater, EmailReport[] value) => updater.Set("emailReporting.reports", value);

        /// <summary>
        /// Never null: a missing value reads as an empty array.
        /// </summary>
        public static EmailReportState[] GetEmailReportingStateReports(this IGlobalAppSettingsSnapshot snapshot) => snapshot.Get<EmailReportState[]>("emailReportingState.reports") ?? new EmailReportState[0];

        public static void SetEmailReportingStateReports(this IGlobalAppSettingsUpdater updater, EmailReportState[] value) => updater.Set("emailReportingState.reports", value);

        /// <summary>
        /// Never null, unlike GetEnvironmentEnvironmentId, which gives null when unset.
        /// </summary>
        public static EnvironmentSettings GetEnvironment(this IGlobalAppSettingsSnapshot snapshot) => snapshot.Get<EnvironmentSettings>("environment") ?? new EnvironmentSettings();

        public static string GetEnvironmentEnvironmentId(this IGlobalAppSettingsSnapshot snapshot) => snapshot.Get<string>("environment.environmentId");

        /// <summary>
        /// Where LatestVersionChecker asks for the latest released version.
        /// </summary>
        public static string GetVersionCheckUrl(this IGlobalAppSettingsSnapshot snapshot) => snapshot.Get<string>("versionCheck.url");
    }
}
