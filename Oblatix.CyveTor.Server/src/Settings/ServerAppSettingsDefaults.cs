/*
 * Builds the server's default application settings on top of the shared defaults. Each chain of
 * Update calls starts from appSettings.Defaults and its result is assigned back, so the two chains
 * apply in order and the second starts from what the first produced.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Oblatix.CyveTor.Server.RequestThrottling;
using Oblatix.CyveTor.Server.Security.ServerRoles;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;

namespace Oblatix.CyveTor.Server.Settings
{
    public static class ServerAppSettingsDefaults
    {
        /// <summary>
        /// Changes the given settings object in place and returns nothing, so callers read the
        /// result from appSettings.Defaults afterwards.
        /// </summary>
        public static void SetServerDefaults(this GlobalAppSettings appSettings)
        {
            // Must run before the chains below, because they start from appSettings.Defaults as
            // this call leaves it.
            appSettings.SetSharedDefaults();

            // Several values here repeat the ServerSettings constructor defaults: Monday as first
            // day, 8 expected hours, presence 9:30 to 15:30, a 12 hour republish time, password
            // length 8 with 2 character groups, and screenshots kept 3 days. Changing one place
            // does not change the other. The decimal separator is read from the current culture
            // when this runs, so it can differ between machines. Throttling has three enabled
            // rules: two filter POST requests on wildcard paths with a threshold of 1, and a
            // filterless default rule with no threshold.
            appSettings.Defaults = appSettings.Defaults
                .Update("screenshots.multiUser", true)
                .Update("display.dateFormat", "M/D/YYYY")
                .Update("display.decimalSeparator", CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator)
                .Update("display.language", "en")
                .Update("email.authEnabled", false)
                .Update("email.fromDisplayName", "CyveTor Report")
                .Update("email.smtpProviderId", PredefinedSmtpProviderDic.Custom)
                .Update("email.sslEnabled", false)
                .Update("emailReporting.reports", new EmailReport[0])
                .Update("emailReportingState.reports", new EmailReportState[0])
                .Update("general.customCategoriesEnabled", false)
                .Update("general.firstDayOfWeek", DayOfWeek.Monday)
                .Update("general.minRepublishTime", TimeSpan.FromHours(12))
                .Update("passwordPolicy.minCharacterGroups", 2)
                .Update("passwordPolicy.minLength", 8)
                .Update("permissions.defaultServerRoleId", ServerRole.RegularUser.ServerRoleId)
                .Update("screenshots.blur", false)
                .Update("screenshots.keepDays", 3)
                .Update("web.throttling", new Throttling(
                    ruleServerEnabled: true,
                    throttledRequestCheckingInterval: 300,
                    throttledRequestLoggingInterval: 600,
                    rules: new[]
                    {
                        new ThrottlingRule(
                            ruleEnabled: true,
                            filters: new[]
                            {
                                new ThrottlingRuleFilter(httpMethod: "POST", path: "/api/timelines/*/changes"),
                                new ThrottlingRuleFilter(httpMethod: "POST", path: "/api/timelines/*/activityUpdates"),
                            },
                            maxRequestsPerSecondThreshold: 1,
                            blockActiveSecondsAfterThresholdExceeded: null,
                            blockActiveSecondsAfterThresholdExceeded2: null,
                            blockActiveSecondsAfterThresholdExceeded3: 1000),
                        new ThrottlingRule(
                            ruleEnabled: true,
                            filters: new[]
                            {
                                new ThrottlingRuleFilter(httpMethod: "POST", path: "/api/screenshots/*")
                            },
                            maxRequestsPerSecondThreshold: 1,
                            blockActiveSecondsAfterThresholdExceeded: null,
                            blockActiveSecondsAfterThresholdExceeded2: null,
                            blockActiveSecondsAfterThresholdExceeded3: 1000),
                        new ThrottlingRule(
                            ruleEnabled: true,
                            filters: null,  // default rule
                            maxRequestsPerSecondThreshold: null,
                            blockActiveSecondsAfterThresholdExceeded: null,
                            blockActiveSecondsAfterThresholdExceeded2: null,
                            blockActiveSecondsAfterThresholdExceeded3: 10_000),
                    },
                    postponeRequestActiveSecondsWhenThrottled: null
                ))
                .Update("workTime.activeTime", new ServerActiveTimeSettings())
                .Update("workTime.custom", new List<CustomWorkTimeSettings>())
                .Update("workTime.expectedWorkHours", new ExpectedWorkHoursSettings { Enabled = true, Hours = 8.0 })
                .Update("workTime.requiredPresence", new RequiredPresenceSettings
                {
                    Enabled = true,
                    StartTimeOfDay = new TimeSpan(9, 30, 0),
                    EndTimeOfDay = new TimeSpan(15, 30, 0),
                });

            // Plugin caching and client settings delivery start disabled. The default client
            // settings are stored as a JSON string built from ClientSettingsDto.CreateDefault with
            // the shared JSON settings. The string is produced once, when these defaults are set,
            // so later changes to CreateDefault show only after this runs again.
            appSettings.Defaults = appSettings.Defaults
                .Update("plugins.cacheEnabled", false)
                .Update("clientSettings.enabled", false)
                .Update("clientSettings.content", Newtonsoft.Json.JsonConvert.SerializeObject(Controllers.WebSite.Settings.ClientSettingsDto.CreateDefault(), Shared.Json.JsonSettings.Default));
        }
    }
}
