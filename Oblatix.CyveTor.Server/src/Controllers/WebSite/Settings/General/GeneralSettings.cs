/*
 * Builds a read-only view of one user's display, work-time, presence and account settings, plus a
 * small wrapper for the screenshots flag. The constructor reads every value once, all from the
 * same settings snapshot, so the values stay consistent with each other even if settings change
 * later. Work-time and presence values put the user's custom entry over the server-wide defaults.
 * Only Language can be reassigned after construction.
 */
using System;
using System.Linq;
using Oblatix.CyveTor.Server.Settings;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.DayStartShift;
using Oblatix.CyveTor.Shared.Display;
using Oblatix.CyveTor.Shared.Multitenancy;
using Oblatix.CyveTor.Shared.Screenshots.Settings;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Settings.General
{
    /// <summary>
    /// Holds the screenshots flag in its own nested object rather than as a flat property.
    /// </summary>
    public class GeneralScreenshotsSettings
    {
        public GeneralScreenshotsSettings(bool enabled)
        {
            Enabled = enabled;
        }

        public bool Enabled { get; }
    }

    public class GeneralSettings
    {
        public GeneralSettings(GlobalAppSettings globalAppSettings, bool timelinesPublished, ServerUser user, IMultitenancySettings multitenancySettings)
        {
            var snapshot = globalAppSettings.GetSnapshot();
            // SingleOrDefault throws if more than one custom entry has this user's id. With no
            // entry the result is null, and every later ?? then falls back to the server values.
            var customWorkTime = snapshot.GetWorkTimeCustomWorkTime().SingleOrDefault(a => a.OwnerId == user.UserId);
            var workTimeRequiredPresence = snapshot.GetWorkTimeRequiredPresence();
            var workTimeExpectedWorkHours = snapshot.GetWorkTimeExpectedWorkHours();
            var shiftDayStart = snapshot.GetDayStartShift();

            ShiftDayStart = shiftDayStart;
            FirstDayOfWeek = snapshot.GetGeneralFirstDayOfWeek();
            // True only for the 24-hour format, and any other format gives false.
            HourFormat24 = snapshot.GetDisplayHourFormat() == DisplayHourFormat.Hour24;
            DecimalSeparator = snapshot.GetDisplayDecimalSeparator();
            DateFormat = snapshot.GetDisplayDateFormat();
            // True only when the statistics time span format is Hour, and every other format gives
            // false.
            UseDecimalHourFormat = snapshot.GetDisplayStatisticsTimeSpanFormat() == TimeSpanFormat.Hour;

            // A part the user's own entry sets wins over the server's value.
            ExpectedUserWorkHoursEnabled = customWorkTime?.ExpectedWorkHours?.Enabled ?? workTimeExpectedWorkHours.Enabled;
            ExpectedUserWorkHours = customWorkTime?.ExpectedWorkHours?.Hours ?? workTimeExpectedWorkHours.Hours;

            // The from and to times are merged before the seconds are computed. So the seconds
            // always reflect the user's window where one exists, not the server default.
            RequiredPresenceEnabled = customWorkTime?.RequiredPresence?.Enabled ?? workTimeRequiredPresence.Enabled;
            RequiredPresenceFrom = customWorkTime?.RequiredPresence?.StartTimeOfDay ?? workTimeRequiredPresence.StartTimeOfDay;
            RequiredPresenceTo = customWorkTime?.RequiredPresence?.EndTimeOfDay ?? workTimeRequiredPresence.EndTimeOfDay;
            // Start and end go through separate helpers, both given the same day start shift, so
            // the window lines up with a shifted day.
            RequiredPresenceFromInSeconds = RequiredPresenceFrom.StartTimeSpanToSecondsWithDayStartShift(shiftDayStart);
            RequiredPresenceToInSeconds = RequiredPresenceTo.EndTimeSpanToSecondsWithDayStartShift(shiftDayStart);

            CustomCategoriesEnabled = snapshot.GetGeneralCustomCategoriesEnabled();

            TimelinesPublished = timelinesPublished;
            MultitenancyEnabled = multitenancySettings.Enabled;

            Screenshots = new GeneralScreenshotsSettings(snapshot.GetScreenshotsSettings().Enabled);

            IsDemoMode = snapshot.DemoEnabled();
            AuthenticationType = snapshot.AuthenticationType();

            Username = user.Username;

            // A missing Licensing section gives false rather than throwing, through the
            // null-conditional access.
            IsLicense = snapshot.GetClientSettings().DeserializeSettings().Licensing?.License != null;

            Language = snapshot.GetDisplayLanguage();
        }

        public int ShiftDayStart { get; }

        public DayOfWeek FirstDayOfWeek { get; }

        public bool HourFormat24 { get; }

        public string DecimalSeparator { get; }

        public string DateFormat { get; }

        public bool UseDecimalHourFormat { get; }

        public bool ExpectedUserWorkHoursEnabled { get; }

        public double ExpectedUserWorkHours { get; }

        public bool RequiredPresenceEnabled { get; }

        public TimeSpan RequiredPresenceFrom { get; }

        public TimeSpan RequiredPresenceTo { get; }

        public int RequiredPresenceFromInSeconds { get; }

        public int RequiredPresenceToInSeconds { get; }

        public bool CustomCategoriesEnabled { get; }

        public GeneralScreenshotsSettings Screenshots { get; }

        public bool TimelinesPublished { get; }

        public bool MultitenancyEnabled { get; }

        public bool IsDemoMode { get; }

        public string AuthenticationType { get; }

        public string ChangeEmailUrl { get; }

        public string ChangePasswordUrl { get; }

        public string Username { get; }

        public bool IsLicense { get; }

        /// <summary>
        /// The only settable member, so a caller can replace the language read from settings after
        /// construction.
        /// </summary>
        public string Language { get; set; }
    }
}
