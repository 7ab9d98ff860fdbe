/*
 * Turns a stored ClientSettings record into a flat view model for editing server-managed client
 * settings. CreateFromResult deserializes the stored JSON into a ClientSettingsDto, sanitizes it,
 * then copies each nested setting onto a public field, using a fixed default when the setting is
 * absent. Most settings come as a pair: the value field and an Override flag that is true only
 * when the JSON supplied that setting, so the page can tell an explicit value from a default.
 * Other fields are derived, such as the publish flags taken from timeline schema names and the
 * backup time split between daily and weekly.
 */
using System;
using System.Linq;
using Oblatix.CyveTor.Shared.ApiClients;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.DataExport;
using Oblatix.CyveTor.Shared.UserSettings.Dto;
using Oblatix.CyveTor.Shared.UserSettings.Dto.Common;
using Newtonsoft.Json;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Settings
{
    /// <summary>
    /// Plain public fields, one per setting shown on the page; a new instance holds CLR defaults
    /// (false, 0, null) until CreateFromResult fills it in.
    /// </summary>
    public class ClientSettingsGetViewModel
    {
        /// <summary>
        /// Copied from ClientSettings.Enabled rather than from the JSON, so it keeps its value even
        /// when the content deserializes to nothing.
        /// </summary>
        public bool ManageClientSettings;
        public bool UserCanChangePublishSettings;
        public bool PublishTagTimeline;
        public bool PublishComputerUsageTimeline;
        public bool PublishApplicationsTimeline;
        public bool PublishDocumentsTimeline;
        public bool PublishScreenshotsOverride;
        public bool PublishScreenshots;
        public bool PublishPhoneCalls;
        public bool PublishLocations;
        public string LoadTagsFromServerOption;
        /// <summary>
        /// Has no paired Override flag; CreateFromResult falls back to 300 when Server.SyncInterval
        /// is absent, so an explicit 300 and a missing value look the same here.
        /// </summary>
        public int PublishInterval;
        public bool AllowUserSettingsEdit;
        public bool AllowUserOffTheRecord;
        public int AwayWhenInactiveFor;
        public bool ShowAwayView;
        public bool ShowAwayViewOverride;
        public bool EnableScreenshots;
        public bool EnableScreenshotsOverride;
        /// <summary>
        /// Declared nullable, but CreateFromResult assigns it with ?? false, so after that call it
        /// is never null; TrackPrivateBrowsingOverride carries whether it was set.
        /// </summary>
        public bool? TrackPrivateBrowsing;
        public bool TrackPrivateBrowsingOverride;
        /// <summary>
        /// Assigned the DTO's schedule object as is, with no default and no Override flag, so null
        /// here is what marks that no schedule is stored.
        /// </summary>
        public TrackingScheduleDto TrackingSchedule;
        
        // Application tracking vs black and white list
        public bool ApplicationTrackingOverride;
        
        // Website tracking vs black and white list
        public bool WebsiteTrackingOverride;
        
        // Document tracking vs black and white list
        public bool DocumentTrackingOverride;
        
        // Title tracking vs black and white list
        public bool TitleTrackingOverride;
        /// <summary>
        /// Assigned the DTO's TrackingLists as is and may be null; the four tracking Override flags
        /// above are derived from which of its white and black lists are non-null.
        /// </summary>
        public TrackingListsDto TrackingLists;

        public bool CheckForNewVersion;
        public bool CheckForNewVersionOverride;

        public string ServerTags;
        public bool PasswordOverride;
        public string Password;
        public bool ShowTrayIconOverride;
        public bool ShowTrayIcon;
        public bool KeepUiRunningWhenClosed;
        public bool KeepUiRunningWhenClosedOverride;
        public bool AlwaysRunMinimized;
        public bool AlwaysRunMinimizedOverride;
        public bool StartWhenWindowsStarts;
        public bool StartWhenWindowsStartsOverride;
        public bool ProcessMonitorEnabled;
        public bool ProcessMonitorEnabledOverride;
        public DayOfWeek FirstDayOfWeek;
        public bool FirstDayOfWeekOverride;
        public int DayStartShift;
        public bool DayStartShiftOverride;
        public bool TrackAwayWithIdleTimeOverride;
        public bool TrackAwayWithIdleTime;

        public bool TreatSoundAsActive;
        public bool TrackWindowTitles;
        public bool TrackWindowTitlesOverride;
        public int MinActivityDuration;
        public bool MinActivityDurationOverride;
        public bool TrackFavicons;
        public bool TrackFaviconsOverride;
        public bool ShowAwayViewIfStopwatchIsRunning;
        public bool ShowAwayViewIfStopwatchIsRunningOverride;
        public bool ShowAwayViewAlwaysAfterUnlock;
        public bool ShowAwayViewAlwaysAfterUnlockOverride;
        public bool LoginRequired;
        public bool LoginRequiredOverride;
        public int ReminderInterval;
        public bool ReminderIntervalOverride;
        public TrackOnClose TrackOnClose;
        public bool TrackOnCloseOverride;
        public LockOnClose LockOnClose;
        public bool LockOnCloseOverride;
        public bool TooltipDisplay;
        public bool TooltipDisplayOverride;
        public ScreenCaptureMode CaptureMode;
        public bool CaptureModeOverride;
        public int Interval;
        public bool IntervalOverride;
        public ImageFormat Format;
        public bool FormatOverride;
        public int ResolutionScale;
        public bool ResolutionScaleOverride;
        public int Quality;
        public bool QualityOverride;
        public bool DoNotObserveApplicationChange;
        public bool DoNotObserveApplicationChangeOverride;
        public int MaxEnvironmentDirSize;
        public bool MaxEnvironmentDirSizeOverride;
        public string ScreenshotsDir;
        public bool ScreenshotsDirOverride;
        public int KeepDays;
        public bool KeepDaysOverride;
        public bool ScreenshotsTrackingOverride;
        /// <summary>
        /// Always constructed, even when both screenshot process lists are null;
        /// ScreenshotsTrackingOverride is what tells whether either list was given.
        /// </summary>
        public ScreenshotTrackingLists ScreenshotList;
        public bool EnableBackup;
        public bool EnableBackupOverride;
        public bool DailyBackup;
        /// <summary>
        /// Backup weekday as an int, with 1 substituted when none is stored. Inside this class the
        /// simple name DayOfWeek in an expression binds to this field, not to System.DayOfWeek.
        /// </summary>
        public int? DayOfWeek;
        /// <summary>
        /// Only one of TimeOfDay and TimeOfWeek is filled, chosen by DailyBackup; the other keeps
        /// its TimeSpan default of zero.
        /// </summary>
        public TimeSpan TimeOfDay;
        public TimeSpan TimeOfWeek;
        public bool BackupScheduleOverride;
        public string FileName;
        public bool FileNameOverride;
        public string Folder;
        public bool FolderOverride;
        public bool BackupFeatureOverride;
        public bool ReportsDatabaseFeatureEnabled;
        public bool ScreenshotsFeatureEnabled;
        public bool KeepCountOverride;
        public int KeepCount;
        /// <summary>
        /// True only when the stored KeepCount is exactly 0; a missing KeepCount gives false here
        /// while KeepCount itself shows 3.
        /// </summary>
        public bool KeepCountAll;
        public ExportDateTimeFormat ExportDateTimeFormat;
        public bool ExportDateTimeFormatOverride;
        public TimeSpanFormat DaySummaryTimeSpanFormat;
        public bool DaySummaryTimeSpanFormatOverride;
        public TimeSpanFormat StatisticsTimeSpanFormat;
        public bool StatisticsTimeSpanFormatOverride;
        public bool ShowOvernightInactivity;
        public bool ShowOvernightInactivityOverride;
        public bool ProxyAuthenticationOverride;
        public bool ProxyAuthenticationEnable;
        public string ProxyAuthenticationUsername;
        public string ProxyAuthenticationPassword;

        /// <summary>
        /// Reads every setting through null-conditional chains, so a null DTO or any missing
        /// section yields the fixed default for that setting and false for its Override flag.
        /// Example: Tracking.MinActivityDuration absent gives MinActivityDuration 5 and Override
        /// false; stored as 5 gives 5 and Override true.
        /// </summary>
        public static ClientSettingsGetViewModel CreateFromResult(ClientSettings clientSettings)
        {
            var setting = new ClientSettingsGetViewModel();
            // Uses Newtonsoft's default settings, not JsonSettings.Default as
            // ClientSettings.DeserializeSettings does, and keeps a null result instead of
            // substituting an empty DTO, which is why every read below starts with ?.
            var clientSettingsContent = JsonConvert.DeserializeObject<ClientSettingsDto>(clientSettings.Content);
            // Sanitize runs before any value is read, so every default and override flag below
            // reflects the sanitized content; empty or null content leaves every value default.
            clientSettingsContent?.Sanitize(true);

            setting.ManageClientSettings = clientSettings.Enabled;
            // Exact, case-sensitive match on the string "allow"; any other value, or a missing
            // Server section, gives false.
            setting.UserCanChangePublishSettings = clientSettingsContent?.Server?._overrideTimelines == "allow";

            // Each publish flag is true when any entry in Server.Timelines has that exact schema
            // name; a null or empty Timelines list gives false for all six.
            setting.PublishTagTimeline = clientSettingsContent?.Server?.Timelines?.Any(a => a.SchemaName == "CyveTor/Tags") ?? false;
            setting.PublishComputerUsageTimeline = clientSettingsContent?.Server?.Timelines?.Any(a => a.SchemaName == "CyveTor/ComputerUsage") ?? false;
            setting.PublishApplicationsTimeline = clientSettingsContent?.Server?.Timelines?.Any(a => a.SchemaName == "CyveTor/Applications") ?? false;
            setting.PublishDocumentsTimeline = clientSettingsContent?.Server?.Timelines?.Any(a => a.SchemaName == "CyveTor/Documents") ?? false;
            setting.PublishPhoneCalls = clientSettingsContent?.Server?.Timelines?.Any(a => a.SchemaName == "CyveTor/PhoneCalls") ?? false;
            setting.PublishLocations = clientSettingsContent?.Server?.Timelines?.Any(a => a.SchemaName == "CyveTor/Locations") ?? false;
            // Screenshots are reported as published only alongside a computer usage, applications
            // or documents timeline. Example: only the Tags timeline with
            // Server.PublishScreenshots true gives false.
            setting.PublishScreenshots = (setting.PublishComputerUsageTimeline || setting.PublishApplicationsTimeline || setting.PublishDocumentsTimeline) &&
                                                    (clientSettingsContent?.Server?.PublishScreenshots ?? false);
            setting.PublishInterval = clientSettingsContent?.Server?.SyncInterval ?? 300;

            // These two permissions default to true and, like AwayWhenInactiveFor and
            // TreatSoundAsActive below, have no Override flag.
            setting.AllowUserSettingsEdit = clientSettingsContent?.General?.AllowEditSettings ?? true;
            setting.AllowUserOffTheRecord = clientSettingsContent?.Tracking?.AllowOffTheRecord ?? true;
            setting.Password = clientSettingsContent?.Database?.ForcedPassword;
            // Derived from the value just copied rather than from the JSON, so any non-null
            // ForcedPassword, even an empty string, counts as an override.
            setting.PasswordOverride = setting.Password != null;
            setting.TrackWindowTitles = clientSettingsContent?.Tracking?.TrackWindowTitles ?? true;
            setting.TrackWindowTitlesOverride = clientSettingsContent?.Tracking?.TrackWindowTitles != null;
            setting.TrackPrivateBrowsing = clientSettingsContent?.Tracking?.TrackPrivateBrowsing ?? false;
            setting.TrackPrivateBrowsingOverride = clientSettingsContent?.Tracking?.TrackPrivateBrowsing != null;
            setting.TrackingSchedule = clientSettingsContent?.Tracking?.Schedule;
            setting.TrackAwayWithIdleTime = clientSettingsContent?.Tracking?.TrackAwayWithIdleTime ?? true;
            setting.TrackAwayWithIdleTimeOverride = clientSettingsContent?.Tracking?.TrackAwayWithIdleTime != null;
            setting.AwayWhenInactiveFor = clientSettingsContent?.Tracking?.AwayWhenInactiveFor ?? 10;
            setting.TreatSoundAsActive = clientSettingsContent?.Tracking?.TreatSoundAsActive ?? false;
            setting.MinActivityDuration = clientSettingsContent?.Tracking?.MinActivityDuration ?? 5;
            setting.MinActivityDurationOverride = clientSettingsContent?.Tracking?.MinActivityDuration != null;
            setting.TrackFavicons = clientSettingsContent?.Tracking?.TrackFavicons ?? true;
            setting.TrackFaviconsOverride = clientSettingsContent?.Tracking?.TrackFavicons != null;
            // Each list override is true when either its whitelist or its blacklist is present;
            // both null, or no TrackingLists at all, gives false.
            setting.ApplicationTrackingOverride = clientSettingsContent?.Tracking?.TrackingLists?.ProcessWhitelist != null
                                                               || clientSettingsContent?.Tracking?.TrackingLists?.ProcessBlacklist != null;
            setting.WebsiteTrackingOverride = clientSettingsContent?.Tracking?.TrackingLists?.WebsiteWhitelist != null
                                                               || clientSettingsContent?.Tracking?.TrackingLists?.WebsiteBlacklist != null;
            setting.DocumentTrackingOverride = clientSettingsContent?.Tracking?.TrackingLists?.DocumentWhitelist != null
                                                               || clientSettingsContent?.Tracking?.TrackingLists?.DocumentBlacklist != null;
            setting.TitleTrackingOverride = clientSettingsContent?.Tracking?.TrackingLists?.TitleWhitelist != null
                                               || clientSettingsContent?.Tracking?.TrackingLists?.TitleBlacklist != null;
            setting.ScreenshotsTrackingOverride = clientSettingsContent?.Tracking?.Screenshots?.Settings?.ProcessWhitelist != null
                                                               || clientSettingsContent?.Tracking?.Screenshots?.Settings?.ProcessBlacklist != null;
            setting.ScreenshotList = new ScreenshotTrackingLists(clientSettingsContent?.Tracking?.Screenshots?.Settings?.ProcessWhitelist, clientSettingsContent?.Tracking?.Screenshots?.Settings?.ProcessBlacklist);
            setting.TrackingLists = clientSettingsContent?.Tracking?.TrackingLists;
            setting.CheckForNewVersion = clientSettingsContent?.AutomaticVersionCheck?.Enabled ?? true;
            setting.CheckForNewVersionOverride = clientSettingsContent?.AutomaticVersionCheck?.Enabled != null;
            // The away view setting is read from
            // PrivacyAndNotifications.ComingFromAwayNotification, while
            // ShowAwayViewAlwaysAfterUnlock below comes from the Tracking section.
            setting.ShowAwayView = clientSettingsContent?.PrivacyAndNotifications?.ComingFromAwayNotification ?? true;
            setting.ShowAwayViewOverride = clientSettingsContent?.PrivacyAndNotifications?.ComingFromAwayNotification != null;
            setting.ShowTrayIcon = clientSettingsContent?.PrivacyAndNotifications?.ShowTrayIcon ?? true;
            setting.ShowTrayIconOverride = clientSettingsContent?.PrivacyAndNotifications?.ShowTrayIcon != null;
            setting.ShowAwayViewIfStopwatchIsRunning = clientSettingsContent?.PrivacyAndNotifications?.ShowAwayViewIfStopwatchIsRunning ?? true;
            setting.ShowAwayViewIfStopwatchIsRunningOverride =
                clientSettingsContent?.PrivacyAndNotifications?.ShowAwayViewIfStopwatchIsRunning != null;
            setting.ShowAwayViewAlwaysAfterUnlock = clientSettingsContent?.Tracking?.ShowAwayViewAlwaysAfterUnlock ?? false;
            setting.ShowAwayViewAlwaysAfterUnlockOverride = clientSettingsContent?.Tracking?.ShowAwayViewAlwaysAfterUnlock != null;
            setting.LoginRequired = clientSettingsContent?.Tagging?.LoginRequired ?? false;
            setting.LoginRequiredOverride = clientSettingsContent?.Tagging?.LoginRequired != null;
            setting.ReminderInterval = clientSettingsContent?.Tagging?.ReminderInterval ?? 30;
            setting.ReminderIntervalOverride = clientSettingsContent?.Tagging?.ReminderInterval != null;
            setting.TrackOnClose = clientSettingsContent?.PrivacyAndNotifications?.TrackOnClose ?? TrackOnClose.Background;
            setting.TrackOnCloseOverride = clientSettingsContent?.PrivacyAndNotifications?.TrackOnClose != null;
            setting.LockOnClose = clientSettingsContent?.PrivacyAndNotifications?.LockOnClose ?? LockOnClose.TwoSeconds;
            setting.LockOnCloseOverride = clientSettingsContent?.PrivacyAndNotifications?.LockOnClose != null;
            setting.EnableScreenshots = clientSettingsContent?.Screenshots?.Enabled ?? false;
            setting.EnableScreenshotsOverride = clientSettingsContent?.Screenshots?.Enabled != null;
            setting.TooltipDisplay = clientSettingsContent?.Tracking?.Screenshots?.Settings?.TooltipDisplay ?? true;
            setting.TooltipDisplayOverride = clientSettingsContent?.Tracking?.Screenshots?.Settings?.TooltipDisplay != null;
            setting.CaptureMode = clientSettingsContent?.Tracking?.Screenshots?.Settings?.CaptureMode ?? ScreenCaptureMode.AllScreens;
            setting.CaptureModeOverride = clientSettingsContent?.Tracking?.Screenshots?.Settings?.CaptureMode != null;
            setting.Interval = clientSettingsContent?.Tracking?.Screenshots?.Settings?.Interval ?? 60;
            setting.IntervalOverride = clientSettingsContent?.Tracking?.Screenshots?.Settings?.Interval != null;
            setting.Format = clientSettingsContent?.Tracking?.Screenshots?.Settings?.Format ?? ImageFormat.Jpg;
            setting.FormatOverride = clientSettingsContent?.Tracking?.Screenshots?.Settings?.Format != null;
            setting.ResolutionScale = clientSettingsContent?.Tracking?.Screenshots?.Settings?.ResolutionScale ?? 100;
            setting.ResolutionScaleOverride = clientSettingsContent?.Tracking?.Screenshots?.Settings?.ResolutionScale != null;
            setting.Quality = clientSettingsContent?.Tracking?.Screenshots?.Settings?.Quality ?? 50;
            setting.QualityOverride = clientSettingsContent?.Tracking?.Screenshots?.Settings?.Quality != null;
            setting.DoNotObserveApplicationChange = clientSettingsContent?.Tracking?.Screenshots?.Settings?.DoNotObserveApplicationChange ?? false;
            setting.DoNotObserveApplicationChangeOverride =
                clientSettingsContent?.Tracking?.Screenshots?.Settings?.DoNotObserveApplicationChange != null;
            setting.MaxEnvironmentDirSize = clientSettingsContent?.Screenshots?.MaxEnvironmentDirSize ?? 1000;
            setting.MaxEnvironmentDirSizeOverride = clientSettingsContent?.Screenshots?.MaxEnvironmentDirSize != null;
            setting.KeepDays = clientSettingsContent?.Screenshots?.KeepDays ?? 7;
            setting.KeepDaysOverride = clientSettingsContent?.Screenshots?.KeepDays != null;
            setting.ScreenshotsDir = clientSettingsContent?.Screenshots?.Dir;
            // Uses IsNullOrWhiteSpace rather than a null check, so a whitespace-only Dir is still
            // copied into ScreenshotsDir but reported as not overridden; FileName and Folder below
            // follow the same rule.
            setting.ScreenshotsDirOverride = !String.IsNullOrWhiteSpace(clientSettingsContent?.Screenshots?.Dir);
            setting.EnableBackup = clientSettingsContent?.ScheduledBackup?.Enabled ?? false;
            setting.EnableBackupOverride = clientSettingsContent?.ScheduledBackup?.Enabled != null;
            // The substituted 1 applies only when DayOfWeek is missing, which is also exactly the
            // case the next line treats as a daily backup.
            setting.DayOfWeek = clientSettingsContent?.ScheduledBackup?.DayOfWeek ?? 1;
            // A missing DayOfWeek means a daily backup. Example: DayOfWeek 3 with TimeOfDay 02:00
            // gives DailyBackup false, DayOfWeek 3, TimeOfWeek 02:00 and TimeOfDay zero.
            setting.DailyBackup = clientSettingsContent?.ScheduledBackup?.DayOfWeek == null;

            // The single stored TimeOfDay is routed to whichever time field matches the schedule
            // type; a missing time becomes TimeSpan.Zero in the chosen field.
            if(setting.DailyBackup)
                setting.TimeOfDay = clientSettingsContent?.ScheduledBackup?.TimeOfDay ?? TimeSpan.Zero;
            else
                setting.TimeOfWeek = clientSettingsContent?.ScheduledBackup?.TimeOfDay ?? TimeSpan.Zero;
            
            // The && term needs TimeOfDay set, as does the || term, so the flag comes down to
            // whether TimeOfDay is stored; a DayOfWeek without a time gives false.
            setting.BackupScheduleOverride = clientSettingsContent?.ScheduledBackup?.DayOfWeek != null && clientSettingsContent?.ScheduledBackup?.TimeOfDay != null
                                             || clientSettingsContent?.ScheduledBackup?.TimeOfDay != null;
            setting.FileName = clientSettingsContent?.ScheduledBackup?.FileName;
            setting.FileNameOverride = !String.IsNullOrWhiteSpace(clientSettingsContent?.ScheduledBackup?.FileName);
            setting.Folder = clientSettingsContent?.ScheduledBackup?.Folder;
            setting.FolderOverride = !String.IsNullOrWhiteSpace(clientSettingsContent?.ScheduledBackup?.Folder);
            // Features is matched against the enum member names as strings, so a stored name must
            // match the ToString form exactly to turn a feature on.
            setting.ReportsDatabaseFeatureEnabled = clientSettingsContent?.ScheduledBackup?.Features?.Contains(BackupFeature.ReportsDatabase.ToString()) ?? false;
            setting.ScreenshotsFeatureEnabled = clientSettingsContent?.ScheduledBackup?.Features?.Contains(BackupFeature.Screenshots.ToString()) ?? false;
            // True when Features has any entry, including names that match neither known feature;
            // a null or empty list gives false.
            setting.BackupFeatureOverride = clientSettingsContent?.ScheduledBackup?.Features?.Any() ?? false;
            // KeepCount 0 passes through as 0 and sets KeepCountAll; only a missing value becomes
            // 3.
            setting.KeepCount = clientSettingsContent?.ScheduledBackup?.KeepCount ?? 3;
            setting.KeepCountAll = clientSettingsContent?.ScheduledBackup?.KeepCount == 0;
            setting.KeepCountOverride = clientSettingsContent?.ScheduledBackup?.KeepCount != null;
            setting.KeepUiRunningWhenClosed = clientSettingsContent?.General?.KeepUiRunningWhenClosed ?? false;
            setting.KeepUiRunningWhenClosedOverride = clientSettingsContent?.General?.KeepUiRunningWhenClosed != null;
            setting.AlwaysRunMinimized = clientSettingsContent?.General?.AlwaysRunMinimized ?? false;
            setting.AlwaysRunMinimizedOverride = clientSettingsContent?.General?.AlwaysRunMinimized != null;
            setting.StartWhenWindowsStarts = clientSettingsContent?.General?.StartWhenWindowsStarts ?? true;
            setting.StartWhenWindowsStartsOverride = clientSettingsContent?.General?.StartWhenWindowsStarts != null;
            setting.ProcessMonitorEnabled = clientSettingsContent?.General?.ProcessMonitorEnabled ?? false;
            setting.ProcessMonitorEnabledOverride = clientSettingsContent?.General?.ProcessMonitorEnabled != null;
            // Qualified with System because the unqualified name would bind to this class's int?
            // DayOfWeek field; Sunday is the default when none is stored.
            setting.FirstDayOfWeek = clientSettingsContent?.General?.FirstDayOfWeek ?? System.DayOfWeek.Sunday;
            setting.FirstDayOfWeekOverride = clientSettingsContent?.General?.FirstDayOfWeek != null;
            setting.DayStartShift = clientSettingsContent?.Display?.DayStartShift ?? 0;
            setting.DayStartShiftOverride = clientSettingsContent?.Display?.DayStartShift != null;
            setting.ExportDateTimeFormat = clientSettingsContent?.Export?.DateTimeFormat ?? ExportDateTimeFormat.Utc;
            setting.ExportDateTimeFormatOverride = clientSettingsContent?.Export?.DateTimeFormat != null;
            setting.StatisticsTimeSpanFormat = clientSettingsContent?.Display?.StatisticsTimeSpanFormat ?? TimeSpanFormat.ColonHourMinuteSecond;
            setting.StatisticsTimeSpanFormatOverride = clientSettingsContent?.Display?.StatisticsTimeSpanFormat != null;
            setting.DaySummaryTimeSpanFormat = clientSettingsContent?.Display?.DaySummaryTimeSpanFormat ?? TimeSpanFormat.ColonHourMinuteSecond;
            setting.DaySummaryTimeSpanFormatOverride = clientSettingsContent?.Display?.DaySummaryTimeSpanFormat != null;
            setting.ShowOvernightInactivity = clientSettingsContent?.Tracking?.ShowOvernightInactivity ?? false;
            setting.ShowOvernightInactivityOverride = clientSettingsContent?.Tracking?.ShowOvernightInactivity != null;

            // Set whenever a Proxy object exists, even one without credentials.
            setting.ProxyAuthenticationOverride = clientSettingsContent?.Connection?.Proxy != null;
            // Needs both a username and a password to be non-null; a proxy with only one of them
            // leaves this false while its Override flag is still true.
            setting.ProxyAuthenticationEnable = (clientSettingsContent != null && clientSettingsContent.Connection?.Proxy?.Username != null &&
                                                 clientSettingsContent?.Connection?.Proxy?.Password != null);
            setting.ProxyAuthenticationUsername = clientSettingsContent?.Connection?.Proxy?.Username;
            setting.ProxyAuthenticationPassword = clientSettingsContent?.Connection?.Proxy?.Password;

            return setting;
        }
    }
}
