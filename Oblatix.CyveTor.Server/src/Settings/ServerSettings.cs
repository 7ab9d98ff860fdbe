/*
 * Defines the server-wide settings object with its per-owner work time overrides, registers the
 * settings services with Autofac, and supplies helpers that turn work time values into whole
 * seconds. ServerSettings keeps times as TimeSpan and hours as double, and it exposes derived
 * second counts that apply ShiftDayStart. Its copy constructor rebuilds the nested mailing, active
 * time, screenshot and custom work time objects rather than sharing them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Autofac;
using Oblatix.CyveTor.Server.Security.ServerRoles;
using Oblatix.CyveTor.Shared;
using JetBrains.Annotations;

namespace Oblatix.CyveTor.Server.Settings
{
    /// <summary>
    /// One owner's work time override; both parts start null.
    /// </summary>
    public class CustomWorkTimeSettings
    {
        /// <value>
        /// Is server ID if <see cref="CustomWorkTimeSettingsDto.OwnerType"/> is <see cref="CustomWorkTimeSettingsOwnerType.Server"/>.
        /// Is user ID if <see cref="CustomWorkTimeSettingsDto.OwnerType"/> is <see cref="CustomWorkTimeSettingsOwnerType.User"/>.
        /// </value>
        public int OwnerId { get; set; }

        public NullableRequiredPresenceSettings RequiredPresence { get; set; }
        public NullableExpectedWorkHoursSettings ExpectedWorkHours { get; set; }

        public CustomWorkTimeSettings()
        {
            RequiredPresence = null;
            ExpectedWorkHours = null;
        }

        public CustomWorkTimeSettings(CustomWorkTimeSettings orig)
        {
            OwnerId = orig.OwnerId;
            RequiredPresence = orig.RequiredPresence;
            ExpectedWorkHours = orig.ExpectedWorkHours;
        }
    }

    /// <summary>
    /// Flat transport form of a custom work time override, where each part is described by a type
    /// selector plus nullable values instead of a nested object.
    /// </summary>
    [PublicAPI]
    public class CustomWorkTimeSettingsDto
    {
        /// <value>
        /// Is server ID if <see cref="OwnerType"/> is <see cref="CustomWorkTimeSettingsOwnerType.Server"/>.
        /// Is user ID if <see cref="OwnerType"/> is <see cref="CustomWorkTimeSettingsOwnerType.User"/>.
        /// </value>
        public int OwnerId { get; set; }

        public CustomWorkTimeSettingsOwnerType OwnerType { get; set; }

        public CustomWorkTimeSetingsType ExpectedUserWorkHoursType { get; set; }
        public double? ExpectedUserWorkHours { get; set; }
        public CustomWorkTimeSetingsType RequiredPresenceType { get; set; }
        public TimeSpan? RequiredPresenceFrom { get; set; }
        public TimeSpan? RequiredPresenceTo { get; set; }
    }

    [PublicAPI]
    public class ServerSettings
    {
        public DateTime? MigratedUtcDate { get; set; }

        public string ServerUrl { get; set; }
        public bool SendErrorReports { get; set; }

        /// <summary>
        /// Offset applied when presence times are turned into seconds through AsShiftedStartTime
        /// and AsShiftedEndTime; the constructor sets it to 0.
        /// </summary>
        public int ShiftDayStart { get; set; }

        public DayOfWeek FirstDayOfWeek { get; set; }
        public bool HourFormat24 { get; set; }
        public string DecimalSeparator { get; set; }
        public string DateFormat { get; set; }

        public bool UseDecimalHourFormat { get; set; }

        #region Expected work hours

        public bool ExpectedUserWorkHoursEnabled { get; set; }

        public double ExpectedUserWorkHours { get; set; }

        /// <summary>
        /// Convert.ToInt32 rounds the double second count to the nearest integer and throws
        /// OverflowException when it falls outside the int range.
        /// </summary>
        public int RequiredPresenceFromInSeconds =>
            Convert.ToInt32(RequiredPresenceFrom.AsShiftedStartTime(ShiftDayStart).TotalSeconds);

        public int RequiredPresenceToInSeconds =>
            Convert.ToInt32(RequiredPresenceTo.AsShiftedEndTime(ShiftDayStart).TotalSeconds);

        /// <summary>
        /// For example, 8.0 hours becomes a TimeSpan of 8 hours, which is 28800 seconds; 7.5 hours
        /// gives 27000.
        /// </summary>
        public int ExpectedUserWorkHoursInSeconds => Convert.ToInt32(TimeSpan.FromHours(ExpectedUserWorkHours).TotalSeconds);
        #endregion

        public bool RequiredPresenceEnabled { get; set; }

        public TimeSpan RequiredPresenceFrom { get; set; }

        public TimeSpan RequiredPresenceTo { get; set; }

        public TimeSpan MinRepublishTime { get; set; }

        public int DefaultRoleId { get; set; }

        public ServerMailingSettings MailingSettings { get; set; }

        public ServerActiveTimeSettings ActiveTimeSettings { get; set; }

        public List<CustomWorkTimeSettings> CustomWorkTimeSettings { get; set; }

        public string Setup { get; set; } = null;

        public bool CustomCategoriesEnabled { get; set; }

        public int MinPasswordLength { get; set; }

        public int MinPasswordCharacterGroups { get; set; }

        public ServerScreenshotsSettings Screenshots { get; set; }

        /// <summary>
        /// HourFormat24 is true when the current culture's short time pattern uses the 24-hour
        /// specifier "H": "HH:mm" gives true and "h:mm tt" gives false. Culture-derived values
        /// therefore depend on the machine. ServerUrl, DateFormat and MigratedUtcDate start null.
        /// </summary>
        public ServerSettings()
        {
            SendErrorReports = true;
            ShiftDayStart = 0;
            FirstDayOfWeek = DayOfWeek.Monday;
            HourFormat24 = CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern.Contains("H");
            DecimalSeparator = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
            UseDecimalHourFormat = true;
            ExpectedUserWorkHoursEnabled = true;
            ExpectedUserWorkHours = 8.0;
            RequiredPresenceEnabled = true;
            RequiredPresenceFrom = new TimeSpan(9, 30, 0);
            RequiredPresenceTo = new TimeSpan(15, 30, 0);
            MinRepublishTime = TimeSpan.FromHours(12);
            DefaultRoleId = ServerRole.RegularUser.ServerRoleId;
            MailingSettings = new ServerMailingSettings();
            ActiveTimeSettings = new ServerActiveTimeSettings();
            CustomWorkTimeSettings = new List<CustomWorkTimeSettings>();
            Setup = null;
            CustomCategoriesEnabled = false;
            MinPasswordLength = 8;
            MinPasswordCharacterGroups = 2;
            Screenshots = new ServerScreenshotsSettings();
        }

        /// <summary>
        /// Scalars are copied directly, while MailingSettings, ActiveTimeSettings and Screenshots
        /// are rebuilt through their copy constructors, so the original must have these set. A null
        /// CustomWorkTimeSettings list stays null instead of throwing.
        /// </summary>
        public ServerSettings(ServerSettings orig)
        {
            ServerUrl = orig.ServerUrl;
            SendErrorReports = orig.SendErrorReports;
            ShiftDayStart = orig.ShiftDayStart;
            FirstDayOfWeek = orig.FirstDayOfWeek;
            HourFormat24 = orig.HourFormat24;
            DateFormat = orig.DateFormat;
            DecimalSeparator = orig.DecimalSeparator;
            UseDecimalHourFormat = orig.UseDecimalHourFormat;
            ExpectedUserWorkHoursEnabled = orig.ExpectedUserWorkHoursEnabled;
            ExpectedUserWorkHours = orig.ExpectedUserWorkHours;
            RequiredPresenceEnabled = orig.RequiredPresenceEnabled;
            RequiredPresenceFrom = orig.RequiredPresenceFrom;
            RequiredPresenceTo = orig.RequiredPresenceTo;
            MinRepublishTime = orig.MinRepublishTime;
            DefaultRoleId = orig.DefaultRoleId;
            MailingSettings = new ServerMailingSettings(orig.MailingSettings);
            ActiveTimeSettings = new ServerActiveTimeSettings(orig.ActiveTimeSettings); 
            CustomWorkTimeSettings = orig.CustomWorkTimeSettings?.Select(a => new CustomWorkTimeSettings(a)).ToList();
            Setup = orig.Setup;
            CustomCategoriesEnabled = orig.CustomCategoriesEnabled;
            MinPasswordLength = orig.MinPasswordLength;
            MinPasswordCharacterGroups = orig.MinPasswordCharacterGroups;
            Screenshots = new ServerScreenshotsSettings(orig.Screenshots);
        }
    }

    /// <summary>
    /// Carries a ServerSettings instance; the get-only property fixes the reference at
    /// construction.
    /// </summary>
    public class ServerSettingsChanged
    {
        public ServerSettings ServerSettings { get; }

        public ServerSettingsChanged(ServerSettings serverSettings)
        {
            ServerSettings = serverSettings;
        }
    }

    public class SettingsServiceModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            // One ServerSettingsService instance is created per container and returned for both
            // IServerSettingsService and ICacheThings, so state held under one interface is seen
            // through the other.
            builder.RegisterType<ServerSettingsService>()
                .As<IServerSettingsService>()
                .As<ICacheThings>()
                .SingleInstance();

            // Both are also single shared instances.
            builder.RegisterType<MigrateLegacyUserSettingsDatabase>().SingleInstance();
            builder.RegisterType<PredefinedSmtpProviderDic>().SingleInstance();
        }
    }

    /// <summary>
    /// Same conversions as the ServerSettings seconds properties, but for any TimeSpan, shift or
    /// hour value, with the same rounding and overflow behaviour of Convert.ToInt32.
    /// </summary>
    public static class WorkTimeSettingsExtensions
    {
        public static int StartTimeSpanToSecondsWithDayStartShift(this TimeSpan start, int dayStartShift) =>
            Convert.ToInt32(start.AsShiftedStartTime(dayStartShift).TotalSeconds);
        
        public static int EndTimeSpanToSecondsWithDayStartShift(this TimeSpan end, int dayStartShift) =>
            Convert.ToInt32(end.AsShiftedEndTime(dayStartShift).TotalSeconds);

        /// <summary>
        /// For example, 1.25 hours is 75 minutes, giving 4500 seconds.
        /// </summary>
        public static int ExpectedWorkHoursToSeconds(this double workHours) =>
            Convert.ToInt32((TimeSpan.FromHours(workHours)).TotalSeconds);
    }
}
