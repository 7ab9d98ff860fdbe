/*
 * Serves the web UI's read and write endpoints for the centrally enforced client settings. Get
 * checks the EditSettings permission and turns the current snapshot's client settings into a view
 * model, or returns null when the check fails. Post asserts the same permission and builds a
 * ClientSettingsDto from the posted form. Most fields are copied only when their matching Override
 * flag is set, and nested sections are created only when needed. Stored passwords are carried over
 * when the form does not supply new ones. The result is serialized and stored with the existing
 * Licensing block under a global-scope updater, then committed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.UserSettings.Dto.Common;
using JetBrains.Annotations;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Settings
{
    /// <summary>
    /// Both actions share this route prefix and are told apart only by HTTP verb.
    /// </summary>
    [Route("ui-api/clientsettings")]
    public class ClientSettingsController : Controller
    {
        /// <summary>
        /// Holds the global settings. Reads go through snapshots and the single write in Post goes
        /// through an updater.
        /// </summary>
        private readonly GlobalAppSettings _globalAppSettings;
        /// <summary>
        /// Both actions check Operation.EditSettings through this authorizer, on top of the
        /// [Authorize] attribute.
        /// </summary>
        private readonly IAuthorizer _authorizer;

        public ClientSettingsController(GlobalAppSettings globalAppSettings, IAuthorizer authorizer)
        {
            _globalAppSettings = globalAppSettings;
            _authorizer = authorizer;
        }

        /// <summary>
        /// [Authorize] only requires an authenticated caller; the EditSettings permission is
        /// checked inside the method.
        /// </summary>
        [Authorize]
        [HttpGet]
        [CanBeNull]
        public async Task<ClientSettingsGetViewModel> Get(CancellationToken cancellationToken)
        {
            var authorized = await _authorizer.IsAuthorizedAsync(Operation.EditSettings, cancellationToken);

            if (!authorized)
            {
                // A caller without EditSettings gets a null body, not an error. With the default
                // ASP.NET Core output formatters, a null result is sent as 204 No Content.
                return null;
            }

            // Reading uses a snapshot, so no updater is taken for a plain GET.
            var snapshot = _globalAppSettings.GetSnapshot();
            var clientSettings = snapshot.GetClientSettings();

            return ClientSettingsGetViewModel.CreateFromResult(clientSettings);
        }

        [Authorize]
        [HttpPost]
        [NotNull]
        public async Task Post([FromBody]ClientSettingsPostViewModel clientSettingsViewModel)
        {
            // Unlike Get, there is no boolean result and no early return here. Post has no token
            // parameter, so this call and every later await use CancellationToken.None, and an
            // aborted request does not cancel the commit.
            await _authorizer.AssertAuthorizationAsync(Operation.EditSettings, CancellationToken.None);
            // General and Tracking are always created here, so the later General.* and Tracking.*
            // assignments need no ??= guard. Every other section is created lazily by the blocks
            // that write into it.
            var jsonSettings = new ClientSettingsDto
            {
                General = new GeneralSettings
                {
                    AllowEditSettings = clientSettingsViewModel.AllowUserSettingsEdit
                },

                Tracking = new TrackingSettings
                {
                    AllowOffTheRecord = clientSettingsViewModel.AllowUserOffTheRecord
                }
            };

            // Caches the stored client settings between the database password block and the proxy
            // password block. The proxy block uses ??=, so the stored settings are deserialized at
            // most once per request.
            ClientSettingsDto existingForcedSettings = null;
            // There are three outcomes. Without the override, Database stays null. With
            // UpdatePassword, the new password is stored. Otherwise the stored forced password is
            // kept.
            if (clientSettingsViewModel.PasswordOverride)
            {
                if (clientSettingsViewModel.UpdatePassword)
                {
                    // Surrounding whitespace is stripped, so " secret " is stored as "secret".
                    jsonSettings.Database = new DatabaseSettings { ForcedPassword = clientSettingsViewModel.Password.Trim() };
                }
                else
                {
                    // Reads from a fresh snapshot, not from the updater taken near the end of
                    // Post.
                    existingForcedSettings = _globalAppSettings.GetSnapshot().GetClientSettings().DeserializeSettings();
                    existingForcedSettings.RemoveNullProperties(removeEmptyParents: false);
                    // Only ForcedPassword is carried over from the stored settings; no other
                    // stored Database field is copied into the new DTO.
                    jsonSettings.Database = new DatabaseSettings { ForcedPassword = existingForcedSettings?.Database?.ForcedPassword };
                }
            }

            // From here on, each XOverride flag decides whether X is written at all. A cleared
            // flag leaves the property unset in the DTO rather than writing false or a default.
            if (clientSettingsViewModel.ShowAwayViewOverride)
            {
                jsonSettings.PrivacyAndNotifications ??= new PrivacyAndNotificationsSettings();
                jsonSettings.PrivacyAndNotifications.ComingFromAwayNotification = clientSettingsViewModel.ShowAwayView;
            }

            if (clientSettingsViewModel.EnableScreenshotsOverride)
            {
                jsonSettings.Screenshots ??= new ScreenshotsSettings();
                jsonSettings.Screenshots.Enabled = clientSettingsViewModel.EnableScreenshots;
            }

            if (clientSettingsViewModel.TrackWindowTitlesOverride)
            {
                jsonSettings.Tracking.TrackWindowTitles = clientSettingsViewModel.TrackWindowTitles;
            }

            if (clientSettingsViewModel.TrackPrivateBrowsingOverride)
            {
                jsonSettings.Tracking.TrackPrivateBrowsing = clientSettingsViewModel.TrackPrivateBrowsing;
            }

            if (clientSettingsViewModel.KeepUiRunningWhenClosedOverride)
            {
                jsonSettings.General.KeepUiRunningWhenClosed = clientSettingsViewModel.KeepUiRunningWhenClosed;
            }

            if (clientSettingsViewModel.AlwaysRunMinimizedOverride)
            {
                jsonSettings.General.AlwaysRunMinimized = clientSettingsViewModel.AlwaysRunMinimized;
            }

            if (clientSettingsViewModel.StartWhenWindowsStartsOverride)
            {
                jsonSettings.General.StartWhenWindowsStarts = clientSettingsViewModel.StartWhenWindowsStarts;
            }

            if (clientSettingsViewModel.ProcessMonitorEnabledOverride)
            {
                jsonSettings.General.ProcessMonitorEnabled = clientSettingsViewModel.ProcessMonitorEnabled;
            }
            if (clientSettingsViewModel.FirstDayOfWeekOverride)
            {
                jsonSettings.General.FirstDayOfWeek = clientSettingsViewModel.FirstDayOfWeek;
            }

            if (clientSettingsViewModel.DayStartShiftOverride)
            {
                jsonSettings.Display ??= new DisplaySettings();
                jsonSettings.Display.DayStartShift = clientSettingsViewModel.DayStartShift;
            }

            // One override flag controls three tracking fields together: sound-as-activity,
            // idle-based away detection and the inactivity threshold.
            if (clientSettingsViewModel.TrackAwayWithIdleTimeOverride)
            {
                jsonSettings.Tracking.TreatSoundAsActive = clientSettingsViewModel.TreatSoundAsActive;
                jsonSettings.Tracking.TrackAwayWithIdleTime = clientSettingsViewModel.TrackAwayWithIdleTime;
                jsonSettings.Tracking.AwayWhenInactiveFor = clientSettingsViewModel.AwayWhenInactiveFor;
            }

            if (clientSettingsViewModel.MinActivityDurationOverride)
            {
                jsonSettings.Tracking.MinActivityDuration = clientSettingsViewModel.MinActivityDuration;
            }

            if (clientSettingsViewModel.TrackFaviconsOverride)
            {
                jsonSettings.Tracking.TrackFavicons = clientSettingsViewModel.TrackFavicons;
            }

            // PrivacyAndNotifications is shared by several blocks, and each repeats the ??= so
            // that it works whichever of them runs first.
            if (clientSettingsViewModel.ShowTrayIconOverride)
            {
                jsonSettings.PrivacyAndNotifications ??= new PrivacyAndNotificationsSettings();
                jsonSettings.PrivacyAndNotifications.ShowTrayIcon = clientSettingsViewModel.ShowTrayIcon;
            }

            if (clientSettingsViewModel.ShowAwayViewIfStopwatchIsRunningOverride)
            {
                jsonSettings.PrivacyAndNotifications ??= new PrivacyAndNotificationsSettings();
                jsonSettings.PrivacyAndNotifications.ShowAwayViewIfStopwatchIsRunning = clientSettingsViewModel.ShowAwayViewIfStopwatchIsRunning;
            }

            if (clientSettingsViewModel.ShowAwayViewAlwaysAfterUnlockOverride)
            {
                jsonSettings.Tracking.ShowAwayViewAlwaysAfterUnlock = clientSettingsViewModel.ShowAwayViewAlwaysAfterUnlock;
            }

            if (clientSettingsViewModel.LoginRequiredOverride)
            {
                jsonSettings.Tagging ??= new TaggingSettings();
                jsonSettings.Tagging.LoginRequired = clientSettingsViewModel.LoginRequired;
            }

            if (clientSettingsViewModel.ReminderIntervalOverride)
            {
                jsonSettings.Tagging ??= new TaggingSettings();
                jsonSettings.Tagging.ReminderInterval = clientSettingsViewModel.ReminderInterval;
            }

            if (clientSettingsViewModel.TrackOnCloseOverride)
            {
                jsonSettings.PrivacyAndNotifications ??= new PrivacyAndNotificationsSettings();
                jsonSettings.PrivacyAndNotifications.TrackOnClose = clientSettingsViewModel.TrackOnClose;
            }

            if (clientSettingsViewModel.LockOnCloseOverride)
            {
                jsonSettings.PrivacyAndNotifications ??= new PrivacyAndNotificationsSettings();
                jsonSettings.PrivacyAndNotifications.LockOnClose = clientSettingsViewModel.LockOnClose;
            }

            // Screenshot capture options live under Tracking.Screenshots.Settings, separate from
            // the top-level Screenshots section. Both levels are created on demand in every block,
            // and the screenshot tracking list in ParseJsonTrackingLists writes to the same place.
            if (clientSettingsViewModel.TooltipDisplayOverride)
            {
                jsonSettings.Tracking.Screenshots ??= new TrackingScreenshots();
                jsonSettings.Tracking.Screenshots.Settings ??= new TrackingScreenshotsSettings();
                jsonSettings.Tracking.Screenshots.Settings.TooltipDisplay = clientSettingsViewModel.TooltipDisplay;
            }

            if (clientSettingsViewModel.CaptureModeOverride)
            {
                jsonSettings.Tracking.Screenshots ??= new TrackingScreenshots();
                jsonSettings.Tracking.Screenshots.Settings ??= new TrackingScreenshotsSettings();
                jsonSettings.Tracking.Screenshots.Settings.CaptureMode = clientSettingsViewModel.CaptureMode;
            }

            if (clientSettingsViewModel.IntervalOverride)
            {
                jsonSettings.Tracking.Screenshots ??= new TrackingScreenshots();
                jsonSettings.Tracking.Screenshots.Settings ??= new TrackingScreenshotsSettings();
                jsonSettings.Tracking.Screenshots.Settings.Interval = clientSettingsViewModel.Interval;
            }

            if (clientSettingsViewModel.FormatOverride)
            {
                jsonSettings.Tracking.Screenshots ??= new TrackingScreenshots();
                jsonSettings.Tracking.Screenshots.Settings ??= new TrackingScreenshotsSettings();
                jsonSettings.Tracking.Screenshots.Settings.Format = clientSettingsViewModel.Format;
            }

            if (clientSettingsViewModel.ResolutionScaleOverride)
            {
                jsonSettings.Tracking.Screenshots ??= new TrackingScreenshots();
                jsonSettings.Tracking.Screenshots.Settings ??= new TrackingScreenshotsSettings();
                jsonSettings.Tracking.Screenshots.Settings.ResolutionScale = clientSettingsViewModel.ResolutionScale;
            }

            if (clientSettingsViewModel.QualityOverride)
            {
                jsonSettings.Tracking.Screenshots ??= new TrackingScreenshots();
                jsonSettings.Tracking.Screenshots.Settings ??= new TrackingScreenshotsSettings();
                jsonSettings.Tracking.Screenshots.Settings.Quality = clientSettingsViewModel.Quality;
            }

            if (clientSettingsViewModel.DoNotObserveApplicationChangeOverride)
            {
                jsonSettings.Tracking.Screenshots ??= new TrackingScreenshots();
                jsonSettings.Tracking.Screenshots.Settings ??= new TrackingScreenshotsSettings();
                jsonSettings.Tracking.Screenshots.Settings.DoNotObserveApplicationChange = clientSettingsViewModel.DoNotObserveApplicationChange;
            }

            // The top-level Screenshots section also holds the Enabled flag set earlier. These
            // three blocks fill in the directory, its size limit and the retention days.
            if (clientSettingsViewModel.MaxEnvironmentDirSizeOverride)
            {
                jsonSettings.Screenshots ??= new ScreenshotsSettings();
                jsonSettings.Screenshots.MaxEnvironmentDirSize = clientSettingsViewModel.MaxEnvironmentDirSize;
            }

            if (clientSettingsViewModel.ScreenshotsDirOverride)
            {
                jsonSettings.Screenshots ??= new ScreenshotsSettings();
                jsonSettings.Screenshots.Dir = clientSettingsViewModel.ScreenshotsDir;
            }

            if (clientSettingsViewModel.KeepDaysOverride)
            {
                jsonSettings.Screenshots ??= new ScreenshotsSettings();
                jsonSettings.Screenshots.KeepDays = clientSettingsViewModel.KeepDays;
            }

            // ScheduledBackup is created on every post, even when no backup override is set.
            // Features may be null, because SetBackupFeatures returns null when its override is
            // off.
            jsonSettings.ScheduledBackup = new ScheduledBackupSettings();
            jsonSettings.ScheduledBackup.Features = SetBackupFeatures(clientSettingsViewModel);

            if (clientSettingsViewModel.EnableBackupOverride)
            {
                jsonSettings.ScheduledBackup.Enabled = clientSettingsViewModel.EnableBackup;
            }

            // For a daily schedule only TimeOfDay is written and DayOfWeek stays at its default.
            // For a weekly schedule the weekday is set and TimeOfWeek is stored in the same
            // TimeOfDay field.
            if (clientSettingsViewModel.BackupScheduleOverride)
            {
                if (clientSettingsViewModel.DailyBackup)
                {
                    jsonSettings.ScheduledBackup.TimeOfDay = clientSettingsViewModel.TimeOfDay;
                }
                else
                {
                    jsonSettings.ScheduledBackup.DayOfWeek = clientSettingsViewModel.DayOfWeek;
                    jsonSettings.ScheduledBackup.TimeOfDay = clientSettingsViewModel.TimeOfWeek;
                }
            }

            if (clientSettingsViewModel.FileNameOverride)
            {
                jsonSettings.ScheduledBackup.FileName = clientSettingsViewModel.FileName;
            }

            if (clientSettingsViewModel.FolderOverride)
            {
                jsonSettings.ScheduledBackup.Folder = clientSettingsViewModel.Folder;
            }

            if (clientSettingsViewModel.KeepCountOverride)
            {
                // KeepCountAll is encoded as 0. For example, KeepCountAll true with KeepCount 5
                // stores 0, and KeepCountAll false stores 5.
                jsonSettings.ScheduledBackup.KeepCount = clientSettingsViewModel.KeepCountAll ? 0 : clientSettingsViewModel.KeepCount;
            }

            if (clientSettingsViewModel.ExportDateTimeFormatOverride)
            {
                jsonSettings.Export ??= new ExportSettings();
                jsonSettings.Export.DateTimeFormat = clientSettingsViewModel.ExportDateTimeFormat;
            }
            if (clientSettingsViewModel.StatisticsTimeSpanFormatOverride)
            {
                jsonSettings.Display ??= new DisplaySettings();
                jsonSettings.Display.StatisticsTimeSpanFormat = clientSettingsViewModel.StatisticsTimeSpanFormat;
            }
            if (clientSettingsViewModel.DaySummaryTimeSpanFormatOverride)
            {
                jsonSettings.Display ??= new DisplaySettings();
                jsonSettings.Display.DaySummaryTimeSpanFormat = clientSettingsViewModel.DaySummaryTimeSpanFormat;
            }

            if (clientSettingsViewModel.ShowOvernightInactivityOverride)
            {
                jsonSettings.Display ??= new DisplaySettings();
                jsonSettings.Tracking.ShowOvernightInactivity = clientSettingsViewModel.ShowOvernightInactivity;
            }

            // Writes a schedule only when its override is set and weekdays were posted.
            ParseJsonTrackingSchedule(jsonSettings,
                                      clientSettingsViewModel.TrackingScheduleOverride,
                                      clientSettingsViewModel.TrackingScheduleWeekdays,
                                      clientSettingsViewModel.TrackingScheduleFrom,
                                      clientSettingsViewModel.TrackingScheduleTo);

            // Handles the application, website, document, title and screenshot lists with the same
            // only/except/all pattern.
            ParseJsonTrackingLists(jsonSettings,
                                   clientSettingsViewModel.ApplicationTrackingOverride,
                                   clientSettingsViewModel.ApplicationTracking,
                                   clientSettingsViewModel.ApplicationsList,
                                   clientSettingsViewModel.WebsiteTrackingOverride,
                                   clientSettingsViewModel.WebSiteTracking,
                                   clientSettingsViewModel.WebSitesList,
                                   clientSettingsViewModel.DocumentTrackingOverride,
                                   clientSettingsViewModel.DocumentTracking,
                                   clientSettingsViewModel.DocumentsList,
                                   clientSettingsViewModel.TitleTrackingOverride,
                                   clientSettingsViewModel.TitleTracking,
                                   clientSettingsViewModel.TitlesList,
                                   clientSettingsViewModel.ScreenshotsTrackingOverride,
                                   clientSettingsViewModel.ScreenshotsTracking,
                                   clientSettingsViewModel.ScreenshotList);

            if (clientSettingsViewModel.CheckForNewVersionOverride)
            {
                jsonSettings.AutomaticVersionCheck ??= new AutomaticVersionCheckSettings();
                jsonSettings.AutomaticVersionCheck.Enabled = clientSettingsViewModel.CheckForNewVersion;
            }

            // When enabled, the username comes from the form and the password is either replaced
            // or carried over. When disabled, both are set to null on purpose while the Proxy
            // object itself stays.
            if (clientSettingsViewModel.ProxyAuthenticationOverride)
            {
                jsonSettings.Connection ??= new ConnectionSettings();
                jsonSettings.Connection.Proxy ??= new ProxySettings();

                if (clientSettingsViewModel.ProxyAuthenticationEnable)
                {
                    jsonSettings.Connection.Proxy.Username = clientSettingsViewModel.ProxyAuthenticationUsername;
                    if (clientSettingsViewModel.UpdateProxyAuthenticationPassword)
                    {
                        jsonSettings.Connection.Proxy.Password = clientSettingsViewModel.ProxyAuthenticationPassword;
                    }
                    else
                    {
                        // Reuses the stored settings if the database password block already loaded
                        // them; otherwise loads them now from a snapshot.
                        existingForcedSettings ??= _globalAppSettings.GetSnapshot().GetClientSettings().DeserializeSettings();
                        existingForcedSettings.RemoveNullProperties(removeEmptyParents: false);
                        jsonSettings.Connection.Proxy.Password = existingForcedSettings?.Connection?.Proxy?.Password;
                    }
                }
                else
                {
                    jsonSettings.Connection.Proxy.Username = null;
                    jsonSettings.Connection.Proxy.Password = null;
                }
            }

            // The Server section is rebuilt on every post, whatever override flags are set. It is
            // attached only after RemoveNullProperties runs near the end.
            var server = new SettingsServer();
            var timeLines = new List<SettingsServerTimelineDto>();
            if (clientSettingsViewModel.PublishTagTimeline)
            {
                // The Tags timeline is the only one given the Home value "server"; the others get
                // a null Home.
                timeLines.Add(new SettingsServerTimelineDto { Home = "server", SchemaName = "CyveTor/Tags" });
            }
            if (clientSettingsViewModel.PublishComputerUsageTimeline)
            {
                timeLines.Add(new SettingsServerTimelineDto { Home = null, SchemaName = "CyveTor/ComputerUsage" });
            }
            if (clientSettingsViewModel.PublishApplicationsTimeline)
            {
                timeLines.Add(new SettingsServerTimelineDto { Home = null, SchemaName = "CyveTor/Applications" });
            }
            if (clientSettingsViewModel.PublishDocumentsTimeline)
            {
                timeLines.Add(new SettingsServerTimelineDto { Home = null, SchemaName = "CyveTor/Documents" });
            }
            if (clientSettingsViewModel.PublishLocations)
            {
                timeLines.Add(new SettingsServerTimelineDto { Home = null, SchemaName = "CyveTor/Locations" });
            }
            if (clientSettingsViewModel.PublishPhoneCalls)
            {
                timeLines.Add(new SettingsServerTimelineDto { Home = null, SchemaName = "CyveTor/PhoneCalls" });
            }

            // Screenshots are published only if the flag is set and at least one of the usage,
            // applications or documents timelines is published. For example, PublishScreenshots
            // with only the Tags timeline gives false.
            if ((clientSettingsViewModel.PublishComputerUsageTimeline || clientSettingsViewModel.PublishApplicationsTimeline || clientSettingsViewModel.PublishDocumentsTimeline) &&
                clientSettingsViewModel.PublishScreenshots)
            {
                server.PublishScreenshots = true;
            }
            else
            {
                server.PublishScreenshots = false;
            }

            server.Timelines = timeLines.ToArray();
            // PublishInterval arrives as a string. A value such as "15" sets SyncInterval to 15,
            // and an empty or non-numeric value leaves SyncInterval at its default.
            if (int.TryParse(clientSettingsViewModel.PublishInterval, out var timePublishInterval))
            {
                server.SyncInterval = timePublishInterval;
            }

            // When the user may not change publish settings, both override markers keep whatever
            // SettingsServer sets by default.
            if (clientSettingsViewModel.UserCanChangePublishSettings)
            {
                server._overrideTimelines = "allow";
                server._overridePublishScreenshots = "allow";
            }

            // The order matters. _override, Server and Licensing are assigned after this call, so
            // they are not passed through RemoveNullProperties.
            jsonSettings.RemoveNullProperties();
            // Every post marks the whole client settings document with the override value
            // "forbid".
            jsonSettings._override = "forbid";
            jsonSettings.Server = server;
            // True only for a daily schedule with its override set. It is computed here because
            // the null dayOfWeek is written back after serialization.
            var shouldKeepNullDayOfWeekForBackup = clientSettingsViewModel.DailyBackup && clientSettingsViewModel.BackupScheduleOverride;

            // The global-scope updater lives until the method returns. The read of the existing
            // settings and the final write both go through it.
            using var updater = await _globalAppSettings.GetUpdaterForGlobalScopeAsync(CancellationToken.None);
            // Unlike the password carry-over above, the existing settings here are read through
            // the updater, not a snapshot.
            var existingSettings = updater.GetClientSettings().DeserializeSettings();

            // The form has no licensing fields, so the stored Licensing block is copied in and a
            // post does not drop it.
            jsonSettings.Licensing = existingSettings.Licensing;

            // Serializes with the shared JSON options, then wraps the result in DynamicSettings so
            // that single paths can be changed afterward.
            var dynamicSettings = new DynamicSettings(Newtonsoft.Json.JsonConvert.SerializeObject(jsonSettings, Oblatix.CyveTor.Shared.Json.JsonSettings.Default));

            // Setting the "dayOfWeek" to null deletes the property.
            // However, we wish to keep the following structure for backup settings:
            //
            //  "scheduledBackup", {
            //     "dayOfWeek": null
            //  }
            //
            // This communicates to the various clients that the backup happens every day.
            if (shouldKeepNullDayOfWeekForBackup)
            {
                // Update returns a settings object, which is assigned back to dynamicSettings
                // before it is serialized.
                dynamicSettings = dynamicSettings.Update("scheduledBackup.dayOfWeek", jsonSettings.ScheduledBackup.DayOfWeek);
            }

            // The ManageClientSettings flag from the form is stored together with the serialized
            // settings.
            updater.SetClientSettings(new ClientSettings(dynamicSettings.Serialize(), clientSettingsViewModel.ManageClientSettings));

            // Nothing is stored until this commit; if any earlier step throws, the stored settings
            // stay unchanged.
            await updater.CommitAsync(CancellationToken.None);
        }

        [NotNull]
        private string[] SplitTrackingList([CanBeNull] string s)
        {
            // A null input gives an empty array. Otherwise the split options drop empty entries
            // and trim each entry, so blank lines and padding do not become list items.
            return s?.SplitIntoLines(StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries) ?? new string[0];
        }

        private void ParseJsonTrackingSchedule(ClientSettingsDto jsonSettings, bool scheduleOverride, string[] weekdays, string from, string to)
        {
            // Without posted weekdays no schedule is written, even when the override flag is set.
            if (!scheduleOverride || weekdays == null)
            {
                return;
            }

            // TimeSpan.Parse throws for a null or malformed value, so an override with bad times
            // fails the whole post before anything is committed.
            var trackFrom = TimeSpan.Parse(from);
            var trackTo = TimeSpan.Parse(to);

            jsonSettings.Tracking.Schedule = new TrackingScheduleDto();
            // Each weekday string goes through int.Parse, and every day gets the same single
            // from–to window formatted as hours and minutes. For example, weekdays "1" and "2"
            // with from "08:30:00" and to "17:00:00" give two Day entries, each with the window
            // "08:30" to "17:00".
            jsonSettings.Tracking.Schedule.Days = weekdays.Select(t => new Day(
               int.Parse(t),
               new[] { new TrackingEnabledDto($"{trackFrom:hh\\:mm}", $"{trackTo:hh\\:mm}") })).ToArray();
        }

        private void ParseJsonTrackingLists(ClientSettingsDto jsonSettings,
                                            bool applicationTrackingOverride, [CanBeNull] string applicationTracking, [CanBeNull] string applicationList,
                                            bool websiteTrackingOverride, [CanBeNull] string websiteTracking, [CanBeNull] string websitesList,
                                            bool documentTrackingOverride, [CanBeNull] string documentTracking, [CanBeNull] string documentsList,
                                            bool titleTrackingOverride, [CanBeNull] string titleTracking, [CanBeNull] string titlesList,
                                            bool screenshotTrackingOverride, [CanBeNull] string screenshotTracking, [CanBeNull] string screenshotList)
        {
            // "only" fills the whitelist, "except" fills the blacklist and "all" stores an empty
            // blacklist. Any other value still creates TrackingLists but sets neither list. Only
            // one of the two lists is written per category in a post.
            if (applicationTrackingOverride)
            {
                jsonSettings.Tracking.TrackingLists ??= new TrackingListsDto();

                if (applicationTracking == "only")
                {
                    jsonSettings.Tracking.TrackingLists.ProcessWhitelist = SplitTrackingList(applicationList);
                }
                else if (applicationTracking == "except")
                {
                    jsonSettings.Tracking.TrackingLists.ProcessBlacklist = SplitTrackingList(applicationList);
                }
                else if (applicationTracking == "all")
                {
                    jsonSettings.Tracking.TrackingLists.ProcessBlacklist = new string[0];
                }
            }

            if (websiteTrackingOverride)
            {
                jsonSettings.Tracking.TrackingLists ??= new TrackingListsDto();

                if (websiteTracking == "only")
                {
                    jsonSettings.Tracking.TrackingLists.WebsiteWhitelist = SplitTrackingList(websitesList);
                }
                else if (websiteTracking == "except")
                {
                    jsonSettings.Tracking.TrackingLists.WebsiteBlacklist = SplitTrackingList(websitesList);
                }
                else if (websiteTracking == "all")
                {
                    jsonSettings.Tracking.TrackingLists.WebsiteBlacklist = new string[0];
                }
            }

            if (documentTrackingOverride)
            {
                jsonSettings.Tracking.TrackingLists ??= new TrackingListsDto();

                if (documentTracking == "only")
                {
                    jsonSettings.Tracking.TrackingLists.DocumentWhitelist = SplitTrackingList(documentsList);
                }
                else if (documentTracking == "except")
                {
                    jsonSettings.Tracking.TrackingLists.DocumentBlacklist = SplitTrackingList(documentsList);
                }
                else if (documentTracking == "all")
                {
                    jsonSettings.Tracking.TrackingLists.DocumentBlacklist = new string[0];
                }
            }
            if (titleTrackingOverride)
            {
                jsonSettings.Tracking.TrackingLists ??= new TrackingListsDto();

                if (titleTracking == "only")
                {
                    jsonSettings.Tracking.TrackingLists.TitleWhitelist = SplitTrackingList(titlesList);
                }
                else if (titleTracking == "except")
                {
                    jsonSettings.Tracking.TrackingLists.TitleBlacklist = SplitTrackingList(titlesList);
                }
                else if (titleTracking == "all")
                {
                    jsonSettings.Tracking.TrackingLists.TitleBlacklist = new string[0];
                }
            }

            // The screenshot list follows the same three modes but is written under
            // Tracking.Screenshots.Settings, not TrackingLists.
            if (screenshotTrackingOverride)
            {
                jsonSettings.Tracking.Screenshots ??= new TrackingScreenshots();
                jsonSettings.Tracking.Screenshots.Settings ??= new TrackingScreenshotsSettings();

                if (screenshotTracking == "only")
                {
                    jsonSettings.Tracking.Screenshots.Settings.ProcessWhitelist = SplitTrackingList(screenshotList);
                }
                else if (screenshotTracking == "except")
                {
                    jsonSettings.Tracking.Screenshots.Settings.ProcessBlacklist = SplitTrackingList(screenshotList);
                }
                else if (screenshotTracking == "all")
                {
                    jsonSettings.Tracking.Screenshots.Settings.ProcessBlacklist = new string[0];
                }
            }
        }

        /// <summary>
        /// Returns null when the backup feature override is off. Otherwise CoreDatabase is always
        /// included and the other two features are added if checked. For example, reports enabled
        /// and screenshots off give ["CoreDatabase", "ReportsDatabase"], because enum ToString
        /// yields the member names.
        /// </summary>
        private string[] SetBackupFeatures(ClientSettingsPostViewModel clientSettingsViewModel)
        {
            var features = new List<BackupFeature>();

            if (clientSettingsViewModel.BackupFeatureOverride)
            {
                features.Add(BackupFeature.CoreDatabase);
                if (clientSettingsViewModel.ReportsDatabaseFeatureEnabled) features.Add(BackupFeature.ReportsDatabase);
                if (clientSettingsViewModel.ScreenshotsFeatureEnabled) features.Add(BackupFeature.Screenshots);

                return features.Distinct().Select(t => t.ToString()).ToArray();
            }

            // Null leaves ScheduledBackup.Features unset in the DTO.
            return null;
        }
    }
}
