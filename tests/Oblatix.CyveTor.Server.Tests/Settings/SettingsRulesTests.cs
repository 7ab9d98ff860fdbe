/*
 * Unit tests on settings objects built in memory, with no running server. CreateSettings applies
 * the server defaults and then adds one read-only memory source with the given key and value
 * pairs. The tests then read snapshots back to check defaults, how secrets are stored, the mail
 * report and work-time conversions, and the view models built from settings.
 */
using System;
using System.Threading.Tasks;
using Oblatix.CyveTor.Server.Controllers.WebSite.Settings;
using Oblatix.CyveTor.Server.Controllers.WebSite.Settings.General;
using Oblatix.CyveTor.Server.Controllers.WebSite.Settings.Setup;
using Oblatix.CyveTor.Server.Security.ServerRoles;
using Oblatix.CyveTor.Server.Settings;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Multitenancy;
using Oblatix.CyveTor.Shared.Users;
using Xunit;

namespace Oblatix.CyveTor.Server.Tests.Settings
{
    /// <summary>
    /// Unlike the other test classes, this one uses no server fixture and builds its own settings
    /// objects.
    /// </summary>
    public class SettingsRulesTests
    {
        private static GlobalAppSettings CreateSettings(params (string Key, object Value)[] values)
        {
            var settings = new GlobalAppSettings();
            settings.SetServerDefaults();
            var readOnly = new DynamicSettings();
            // Update returns the settings to keep, so the result is reassigned on every pass.
            foreach (var (key, value) in values)
                readOnly = readOnly.Update(key, value);
            settings.AddReadOnlySource(new MemorySettingsSource(readOnly));
            return settings;
        }

        [Fact]
        public void Server_defaults_sit_over_the_shared_ones()
        {
            var snapshot = CreateSettings().GetSnapshot();

            Assert.Equal("CyveTor", snapshot.AuthenticationType());
            Assert.Equal(ServerRole.RegularUser.ServerRoleId, snapshot.GetPermissionsDefaultServerRoleId());
            // The required presence ends at 15:30, and a full day expects 8 hours of work.
            Assert.Equal(new TimeSpan(15, 30, 0), snapshot.GetWorkTimeRequiredPresence().EndTimeOfDay);
            Assert.Equal(8.0, snapshot.GetWorkTimeExpectedWorkHours().Hours);
            Assert.Equal(3, snapshot.Get<RequestThrottling.Throttling>("web.throttling").Rules.Length);
            Assert.Equal("CyveTor/Tags", snapshot.GetClientSettings().DeserializeSettings().Server.Timelines[0].SchemaName);
            // No email settings exist by default.
            Assert.Null(snapshot.GetEmail());
        }

        [Fact]
        public async Task Secrets_are_stored_protected_and_read_back_plain_or_masked_in_demo_mode()
        {
            var settings = CreateSettings();
            using (var updater = await settings.GetUpdaterForGlobalScopeAsync())
            {
                updater.SetClientSettings(new Controllers.WebSite.Settings.ClientSettings("{\"database\":{\"forcedPassword\":\"secret\"},\"licensing\":{\"license\":\"trial\"},\"scheduledBackup\":{\"dayOfWeek\":null}}", true));
                await updater.CommitAsync();
            }

            var stored = settings.GetSnapshot().Get<string>("clientSettings.content");
            // The stored content must not contain the secret, but explicit nulls such as dayOfWeek
            // must be kept.
            Assert.DoesNotContain("secret", stored);
            Assert.Contains("\"dayOfWeek\":null", stored);
            var read = settings.GetSnapshot().GetClientSettings().DeserializeSettings();
            // Reading the settings back restores the plain secret.
            Assert.Equal("secret", read.Database.ForcedPassword);
            Assert.Equal("trial", read.Licensing.License);

            // A source added later with demo mode on masks the password as six asterisks.
            settings.AddReadOnlySource(new MemorySettingsSource(new DynamicSettings().Update("demo.enabled", true)));
            Assert.Equal("******", settings.GetSnapshot().GetClientSettings().DeserializeSettings().Database.ForcedPassword);
        }

        [Fact]
        public async Task Deployment_content_is_stored_protected_and_the_saved_object_stays_plain()
        {
            var settings = CreateSettings();
            var content = new DeploymentFileDto { Server = new SettingsServer { Url = "http://server/", Password = "pw" } };
            using (var updater = await settings.GetUpdaterForGlobalScopeAsync())
            {
                updater.SetDeploymentContent(content);
                await updater.CommitAsync();
            }

            // Storing the content leaves the caller's object with its plain password.
            Assert.Equal("pw", content.Server.Password);
            Assert.NotEqual("pw", settings.GetSnapshot().Get<string>("deployment.content.server.password"));
            Assert.Equal("pw", settings.GetSnapshot().GetDeploymentContent().Server.Password);
            // A server URL of just "server" fails validation.
            Assert.Throws<InvalidOperationException>(() => new DeploymentFileDto { Server = new SettingsServer { Url = "server" } }.AssertValid());
        }

        [Fact]
        public void Mail_report_settings_convert_both_ways_and_need_both_halves()
        {
            var form = new ServerMailReportSettings { Id = "r1", Recipients = "a@x\nb@x", TeamId = 3, IsAnnualSelected = false, WeeklyLastSend = new DateTime(2024, 1, 1) };

            // The form splits into report settings and a separate state part.
            var (report, state) = MailReportSettingsHelper.ToSaveFormat(form);
            var back = MailReportSettingsHelper.ToServerMailReportSettings(report, state);

            // Newline-separated recipients become one entry each.
            Assert.Equal(new[] { "a@x", "b@x" }, report.Recipients);
            Assert.Equal("r1", state.Id);
            // Recipients are joined back with newlines. StartTime was never set on the form and
            // comes back as zero.
            Assert.Equal(("a@x\nb@x", 3, false, TimeSpan.Zero), (back.Recipients, back.TeamId, back.IsAnnualSelected, back.StartTime.Value));
            Assert.Equal(form.WeeklyLastSend, back.WeeklyLastSend);
            // Without the state part there is nothing to convert, so the result is null.
            Assert.Null(MailReportSettingsHelper.ToServerMailReportSettings(report, null));
        }

        [Fact]
        public void Work_time_seconds_follow_the_day_start_shift()
        {
            var settings = new ServerSettings();
            // The defaults are 34200 s = 09:30, 55800 s = 15:30 and 28800 s = 8 hours.
            Assert.Equal((34200, 55800, 28800), (settings.RequiredPresenceFromInSeconds, settings.RequiredPresenceToInSeconds, settings.ExpectedUserWorkHoursInSeconds));

            settings.ShiftDayStart = 4;
            settings.RequiredPresenceFrom = new TimeSpan(3, 0, 0);
            settings.RequiredPresenceTo = new TimeSpan(4, 0, 0);
            // With the day starting at 04:00, a start of 03:00 counts as 24 + 3 = 27 h, and an end
            // of 04:00 counts as 24 + 4 = 28 h.
            Assert.Equal((27 * 3600, 28 * 3600), (settings.RequiredPresenceFromInSeconds, settings.RequiredPresenceToInSeconds));
            // An end at midnight with no shift counts as the end of the day, 24 h.
            Assert.Equal(24 * 3600, TimeSpan.Zero.EndTimeSpanToSecondsWithDayStartShift(0));
        }

        [Fact]
        public void General_settings_and_password_policy_come_from_the_settings()
        {
            var settings = CreateSettings(("display.dayStartShift", 2), ("display.hourFormat", "Hour24"), ("passwordPolicy.minLength", 12));

            var general = new GeneralSettings(settings, true, new ServerUser { UserId = 7, Username = "ann" }, new Multitenancy());
            var policy = PasswordPolicyViewModel.CreateFromSettings(settings.GetSnapshot());

            // A shift of 2 leaves 09:30 as 9.5 × 3600 s because 09:30 is after the shift.
            // IsLicense is false and the language is "en".
            Assert.Equal((2, true, 9.5 * 3600, false, "ann", "en"), (general.ShiftDayStart, general.HourFormat24, (double)general.RequiredPresenceFromInSeconds, general.IsLicense, general.Username, general.Language));
            // The minimum length comes from the settings, while the required character groups stay
            // at their default of 2.
            Assert.Equal((12, 2), (policy.MinPasswordLength, policy.MinPasswordCharacterGroups));

            var custom = new[] { new CustomWorkTimeSettings { OwnerId = 7, ExpectedWorkHours = new NullableExpectedWorkHoursSettings { Enabled = false, Hours = 6 } } };
            var own = new GeneralSettings(CreateSettings(("workTime.custom", custom)), true, new ServerUser { UserId = 7, Username = "ann" }, new Multitenancy());
            // The custom entry owned by user 7 overrides that user's expected hours and turns them
            // off.
            Assert.Equal((6.0, false), (own.ExpectedUserWorkHours, own.ExpectedUserWorkHoursEnabled));
        }

        /// <summary>
        /// Stub reporting multitenancy as disabled.
        /// </summary>
        private class Multitenancy : IMultitenancySettings
        {
            public bool Enabled => false;
        }
    }
}
