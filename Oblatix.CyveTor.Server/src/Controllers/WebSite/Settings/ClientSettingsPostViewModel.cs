/*
 * Defines plain data carriers for a settings form post: one class holding a whitelist and a
 * blacklist of process names, and one holding many client settings as public fields. Neither class
 * has behavior. Many settings arrive as a value paired with a bool whose name ends in Override,
 * and the two passwords each come with a separate Update flag.
 */
using System;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.DataExport;
using Oblatix.CyveTor.Shared.UserSettings.Dto.Common;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Settings
{
    /// <summary>
    /// Holds the two process-name arrays as given. The constructor stores the array references
    /// without copying them, so later changes to the caller's arrays show through these properties,
    /// and null arguments stay null.
    /// </summary>
    public class ScreenshotTrackingLists
    {
        public string[] ProcessWhitelist { get; set; }
        public string[] ProcessBlacklist { get; set; }

        public ScreenshotTrackingLists(string[] processWhitelist, string[] processBlacklist)
        {
            ProcessWhitelist = processWhitelist;
            ProcessBlacklist = processBlacklist;
        }
    }

    /// <summary>
    /// Fields left unset keep their language defaults: false for bools, zero for ints, TimeSpans
    /// and enums, and null for strings, arrays and the nullable DayOfWeek. So a missing value
    /// cannot be told apart from an explicit false or zero.
    /// </summary>
    public class ClientSettingsPostViewModel
    {
        public bool ManageClientSettings;

        public bool UserCanChangePublishSettings;
        public bool PublishTagTimeline;
        public bool PublishComputerUsageTimeline;
        public bool PublishApplicationsTimeline;
        public bool PublishDocumentsTimeline;
        public bool PublishScreenshotsOverride;
        public bool PublishScreenshots;
        public bool PublishLocations;
        public bool PublishPhoneCalls;
        /// <summary>
        /// Tags and PublishInterval are raw strings, and this class does not parse or check their
        /// format.
        /// </summary>
        public string Tags;
        public string PublishInterval;

        public bool AllowUserSettingsEdit;
        public bool AllowUserOffTheRecord;

        public int AwayWhenInactiveFor;
        public bool ShowAwayView;
        public bool ShowAwayViewOverride;
        
        public bool EnableScreenshots;
        public bool EnableScreenshotsOverride;

        public bool TrackPrivateBrowsing;
        public bool TrackPrivateBrowsingOverride;

        public bool TrackingScheduleOverride;
        /// <summary>
        /// The weekdays come as an array of strings, and From and To as strings rather than times.
        /// An empty array, null or unparsable text all pass through this class unchanged.
        /// </summary>
        public string[] TrackingScheduleWeekdays;
        public string TrackingScheduleFrom;
        public string TrackingScheduleTo;

        public bool ApplicationTrackingOverride;
        /// <summary>
        /// Each tracking group pairs a mode string with a list. Here the list is a single string,
        /// not an array as TrackingScheduleWeekdays is.
        /// </summary>
        public string ApplicationTracking;
        public string ApplicationsList;

        public bool WebsiteTrackingOverride;
        public string WebSiteTracking;
        public string WebSitesList;

        public bool DocumentTrackingOverride;
        public string DocumentTracking;
        public string DocumentsList;

        public bool TitleTrackingOverride;
        public string TitleTracking;
        public string TitlesList;

        public bool CheckForNewVersion;
        public bool CheckForNewVersionOverride;

        public bool PasswordOverride;
        /// <summary>
        /// The password is paired with a separate UpdatePassword bool rather than relying on
        /// whether the string is null or empty.
        /// </summary>
        public string Password;
        public bool UpdatePassword;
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

        public bool ShowTrayIcon;
        public bool ShowTrayIconOverride;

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

        public ImageFormat Format;
        public bool FormatOverride;

        public int ResolutionScale;
        public bool ResolutionScaleOverride;

        public int Interval;
        public bool IntervalOverride;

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
        public string ScreenshotsTracking;
        public string ScreenshotList;

        public bool EnableBackup;
        public bool EnableBackupOverride;
        public bool DailyBackup;
        /// <summary>
        /// This is a nullable int, not the DayOfWeek enum, so it can be null. A field may share the
        /// DayOfWeek name because C# looks up only types in type positions, so FirstDayOfWeek above
        /// still resolves to System.DayOfWeek.
        /// </summary>
        public int? DayOfWeek;
        /// <summary>
        /// Both TimeSpans are non-nullable, so each defaults to TimeSpan.Zero when not set.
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
        /// <summary>
        /// KeepCountAll is a separate bool, so the value of KeepCount does not by itself carry that
        /// choice.
        /// </summary>
        public int KeepCount;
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
        /// <summary>
        /// The proxy credentials follow the same pattern as Password: a separate
        /// UpdateProxyAuthenticationPassword flag sits beside the password string.
        /// </summary>
        public string ProxyAuthenticationUsername;
        public string ProxyAuthenticationPassword;
        public bool UpdateProxyAuthenticationPassword;
    }
}
