/*
 * Tests the server's analytics alerts and add-tag data through HTTP against a shared running
 * server, plus direct unit checks of RangeService and UntaggedTimeReportResult. Data goes in as
 * timelines: one request creates the timeline and a second posts its changes, and both run as a
 * user named in a header. User names end in a per-instance suffix, so alert queries can filter out
 * other tests' users on the shared server. Tests that change global work-time settings restore
 * them in a finally block, and the other alert expectations rely on those restored values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Oblatix.CyveTor.Server.Handlers.WebSite.Analytics;
using Oblatix.CyveTor.Server.Host;
using Oblatix.CyveTor.Server.Settings;
using Oblatix.CyveTor.Server.TagCombinationLists;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Intervals;
using Oblatix.CyveTor.Shared.Reporting.ReportQueries.UntaggedTime;
using Oblatix.CyveTor.Shared.Users;
using Xunit;

namespace Oblatix.CyveTor.Server.Tests.Reports
{
    /// <summary>
    /// The collection gives these tests one shared ServerFixture, and xUnit runs the tests of one
    /// collection one after another, never side by side.
    /// </summary>
    [Collection(ServerCollection.Name)]
    public class ReportsTests
    {
        private readonly ServerFixture _server;
        /// <summary>
        /// Eight hex characters of a new GUID. xUnit creates an instance per test, so each test
        /// gets its own user-name suffix.
        /// </summary>
        private readonly string _run = Guid.NewGuid().ToString("N").Substring(0, 8);

        public ReportsTests(ServerFixture server)
        {
            _server = server;
        }

        /// <summary>
        /// Acts as the given user through the Test-User header, with environment headers derived
        /// from the same name. It fails with the response text on any non-success status. An empty
        /// body comes back as a JSON null token.
        /// </summary>
        private async Task<JToken> SendAsync(string user, HttpMethod method, string url, object body = null)
        {
            using var request = new HttpRequestMessage(method, url);
            request.Headers.Add("Test-User", user);
            request.Headers.Add("CyveTor-Env-EnvironmentId", "env-" + user);
            request.Headers.Add("CyveTor-Env-DeviceName", "pc-" + user);
            if (body != null)
                request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            using var response = await _server.Client.SendAsync(request);
            var text = await response.Content.ReadAsStringAsync();
            Assert.True(response.IsSuccessStatusCode, text);
            return text.Length == 0 ? JValue.CreateNull() : JToken.Parse(text);
        }

        /// <summary>
        /// Builds one timeline change object that always creates the entity.
        /// </summary>
        private static object Entity(string entityType, int id, object values) => new { changeType = "Create", entityType, entityId = id, values };

        private static object Activity(int id, int groupListId, DateTime start, DateTime end, string notes = null) =>
            Entity("activity", id, new { startTime = start, endTime = end, groupListId, notes });

        /// <summary>
        /// With a server tag timeline the key is sent as null, so the key returned in the create
        /// response is the one used to post the changes.
        /// </summary>
        private async Task<string> PostTimelineAsync(string user, string schemaName, bool serverTagTimeline, params object[] changes)
        {
            var schema = new { name = schemaName, version = "1.0" };
            var timeline = await SendAsync(user, HttpMethod.Post, "api/timelines",
                new { timelineKey = serverTagTimeline ? null : Guid.NewGuid().ToString("N"), name = schemaName, schema });
            var key = (string)timeline["timelineKey"];
            await SendAsync(user, HttpMethod.Post, $"api/timelines/{key}/changes", new { schema, changes });
            return key;
        }

        /// <summary>
        /// Computer usage from 09:00 to 17:00 on the work days of 3 to 14 March 2025 but for the given
        /// days, and each given day as given.
        /// </summary>
        private Task PostComputerUsageAsync(string user, Dictionary<int, (int From, int To)> days)
        {
            // Group 1 is Active and group 2 Idle, and each group list holds one of them, so
            // activities on list 1 count as active time and list 2 as idle.
            var changes = new List<object> { Entity("group", 1, new { key = "Active" }), Entity("group", 2, new { key = "Idle" }),
                Entity("groupList", 1, new { groupIds = new[] { 1 } }), Entity("groupList", 2, new { groupIds = new[] { 2 } }) };
            // Runs over two full weeks, Monday 3 to Sunday 16 March 2025.
            for (var day = 3; day <= 16; day++)
            {
                var date = new DateTime(2025, 3, day, 0, 0, 0, DateTimeKind.Utc);
                // A given day overrides the default. Otherwise weekends are (0, 0) and weekdays
                // run 09:00 to 17:00; for example Saturday 8 becomes (0, 0) unless given.
                var (from, to) = days.TryGetValue(day, out var given) ? given : date.DayOfWeek is DayOfWeek.Saturday or DayOfWeek.Sunday ? (0, 0) : (9, 17);
                // Skips days with no active span, such as (0, 0).
                if (to > from)
                    changes.Add(Activity(day, 1, date.AddHours(from), date.AddHours(to)));
                // Every day, weekends and absent days included, gets an idle hour from 05:00 to
                // 06:00. Ids 100 + day keep these apart from the active activity ids.
                changes.Add(Activity(100 + day, 2, date.AddHours(5), date.AddHours(6)));
            }
            return PostTimelineAsync(user, "CyveTor/ComputerUsage", false, changes.ToArray());
        }

        private async Task<(string Alice, string Bob)> PostTwoUsersAsync()
        {
            var alice = "A-" + _run;
            var bob = "B-" + _run;
            // Alice: late on Tuesday 4, absent on Tuesday 11, active on Saturday 8.
            await PostComputerUsageAsync(alice, new Dictionary<int, (int, int)> { [4] = (10, 18), [11] = (0, 0), [8] = (10, 12) });
            // Bob: leaves early on Wednesday 5, a short day on Wednesday 12.
            await PostComputerUsageAsync(bob, new Dictionary<int, (int, int)> { [5] = (7, 15), [12] = (9, 16) });
            return (alice, bob);
        }

        private async Task<JToken[]> GetAlertsAsync(string user, AlertType alertType, string names)
        {
            var result = await SendAsync(user, HttpMethod.Get, $"ui-api/analytics/alerts?from=3-3-2025&to=2025-03-16&alertType={(int)alertType}");
            // Keeps only groups whose name ends with the given suffix; an empty suffix keeps all
            // users.
            return result["groups"].Where(a => ((string)a["name"]).EndsWith(names)).ToArray();
        }

        private static string[] Days(JToken group) => group["alerts"].Select(a => ((DateTime)a["date"]).ToString("MM-dd")).ToArray();

        private static async Task SetSettingAsync(string key, object value)
        {
            // Commits the value to the global settings scope; the updater is disposed after the
            // commit.
            using var updater = await Startup.Container.Resolve<GlobalAppSettings>().GetUpdaterForGlobalScopeAsync();
            updater.Set(key, value);
            await updater.CommitAsync();
        }

        [Fact]
        public async Task Alerts_give_the_days_of_each_alert_type_per_user_sorted_by_name()
        {
            var (alice, bob) = await PostTwoUsersAsync();

            // Groups come sorted by name, so "A-" comes before "B-". Alice's 10:00 start on the
            // 4th is past the 09:30 required start and is reported as 36000 seconds (10 h).
            var late = await GetAlertsAsync(alice, AlertType.LateArrival, _run);
            Assert.Equal(new[] { alice, bob }, late.Select(a => (string)a["name"]));
            Assert.Equal(new[] { "03-04" }, Days(late[0]));
            Assert.Equal(36000, (int)late[0]["alerts"][0]["startTime"]);
            // Bob still has a group, but with no alerts in it.
            Assert.Empty(Days(late[1]));

            var early = await GetAlertsAsync(alice, AlertType.EarlyLeave, _run);
            Assert.Equal(new[] { new string[0], new[] { "03-05" } }, early.Select(Days));
            // Bob leaves at 15:00 on the 5th, before 15:30, which gives 54000 seconds. His 16:00
            // finish on the 12th is not early.
            Assert.Equal(54000, (int)early[1]["alerts"][0]["endTime"]);

            var short_ = await GetAlertsAsync(alice, AlertType.LessThanExpectedWorktime, _run);
            Assert.Equal(new[] { new string[0], new[] { "03-12" } }, short_.Select(Days));
            // The 12th from 9 to 16 is 7 h, or 25200 seconds. Bob's 7 to 15 on the 5th and Alice's
            // 10 to 18 are both 8 h and are not short.
            Assert.Equal(25200, (int)short_[1]["alerts"][0]["duration"]);

            var absent = await GetAlertsAsync(alice, AlertType.AbsentWorkDays, _run);
            // Alice's empty weekday, the 11th, counts as absent; her Saturday work produces no
            // alert.
            Assert.Equal(new[] { new[] { "03-11" }, new string[0] }, absent.OrderBy(a => (string)a["name"]).Select(Days));
        }

        [Fact]
        public async Task Without_required_presence_late_arrival_and_early_leave_are_empty_and_custom_presence_judges_its_user()
        {
            var (alice, bob) = await PostTwoUsersAsync();
            try
            {
                // With required presence disabled, no user gets late or early alerts, even
                // unfiltered.
                await SetSettingAsync("workTime.requiredPresence", new RequiredPresenceSettings { Enabled = false, StartTimeOfDay = new TimeSpan(9, 30, 0), EndTimeOfDay = new TimeSpan(15, 30, 0) });
                Assert.Empty(await GetAlertsAsync(alice, AlertType.LateArrival, ""));
                Assert.Empty(await GetAlertsAsync(alice, AlertType.EarlyLeave, ""));
                await SetSettingAsync("workTime.requiredPresence", new RequiredPresenceSettings { Enabled = true, StartTimeOfDay = new TimeSpan(9, 30, 0), EndTimeOfDay = new TimeSpan(15, 30, 0) });

                // Custom work-time entries are keyed by numeric owner id, so Bob's id is looked up
                // by user name.
                var bobId = (await Startup.Container.Resolve<IUserDatabase>().GetAllUsersAsync(CancellationToken.None)).Single(a => a.Username == bob).UserId;
                await SetSettingAsync("workTime.custom", new[] { new CustomWorkTimeSettings { OwnerId = bobId, RequiredPresence = new NullableRequiredPresenceSettings { EndTimeOfDay = new TimeSpan(16, 30, 0) } } });
                var early = await GetAlertsAsync(alice, AlertType.EarlyLeave, _run);
                // With Bob's end moved to 16:30, both his 15:00 finish on the 5th and his 16:00
                // finish on the 12th are early, while Alice keeps the default. 16.5 h gives the
                // 59400 seconds below.
                Assert.Equal(new[] { new string[0], new[] { "03-05", "03-12" } }, early.Select(Days));
                Assert.Equal(59400, (int)early[1]["requiredPresenceToInSeconds"]);
            }
            finally
            {
                // Restores the 09:30 to 15:30 window that the other alert test's expectations fit,
                // and clears the custom entries.
                await SetSettingAsync("workTime.requiredPresence", new RequiredPresenceSettings { Enabled = true, StartTimeOfDay = new TimeSpan(9, 30, 0), EndTimeOfDay = new TimeSpan(15, 30, 0) });
                await SetSettingAsync("workTime.custom", new CustomWorkTimeSettings[0]);
            }
        }

        [Fact]
        public async Task Recent_tags_come_newest_first_with_colours_server_tags_and_billable_label()
        {
            // Server tag lists are saved as an admin user set on the request store inside a
            // separate lifetime scope.
            using (var scope = Startup.Container.BeginLifetimeScope())
            {
                scope.Resolve<RequestStore>().User = new ServerUser { UserId = -1, Username = "admin", ServerRoleId = 2 };
                await scope.Resolve<TagCombinationListService>().SaveAsync(new Dictionary<string[], string[]> { [new string[0]] = new[] { "Project A, Design", "Project B" } }, CancellationToken.None);
            }
            var user = "T-" + _run;
            var day = new DateTime(2025, 3, 3, 9, 0, 0, DateTimeKind.Utc);
            await PostTimelineAsync(user, "CyveTor/Tags", true,
                Entity("group", 1, new { key = "Project A", color = "ff0000" }), Entity("group", 2, new { key = "Design", color = "0000ff" }),
                Entity("group", 3, new { key = ":billable", color = "888888" }), Entity("group", 4, new { key = "Project B", color = "00ff00" }),
                Entity("groupList", 1, new { groupIds = new[] { 2, 1 } }), Entity("groupList", 2, new { groupIds = new[] { 3, 4 } }),
                Activity(1, 1, day, day.AddHours(1), "first"), Activity(2, 2, day.AddHours(1), day.AddHours(2), "billed"),
                Activity(3, 1, day.AddHours(2), day.AddHours(3), "again"));

            var result = await SendAsync(user, HttpMethod.Get, "ui-api/personal/addTag/get");

            var recent = result["recentTags"];
            // Newest first: activity 3 on list 1, then activity 2 on list 2. List 1 appears once
            // and takes the notes of its latest activity. Display names follow groupIds order and
            // leave out ":billable", which sets isBillable instead. Each colour comes from the
            // first non-billable group of its list.
            Assert.Equal(new[] { "Design, Project A", "Project B" }, recent.Select(a => (string)a["displayName"]));
            Assert.Equal(new[] { "again", "billed" }, recent.Select(a => (string)a["notes"]));
            Assert.Equal(new[] { "#0000ff", "#00ff00" }, recent.Select(a => (string)a["color"]));
            Assert.Equal(new[] { false, true }, recent.Select(a => (bool)a["isBillable"]));
            Assert.Equal(new[] { "Project A, Design", "Project B" }, result["serverTags"].Select(a => (string)a));
            Assert.Equal("billable", (string)result["billableLabel"]);

            // A user with no timeline gets an empty body, read as JSON null.
            Assert.Equal(JTokenType.Null, (await SendAsync("N-" + _run, HttpMethod.Get, "ui-api/personal/addTag/get")).Type);
        }

        [Fact]
        public void Range_service_counts_the_first_five_days_of_the_week_less_work_free_dates()
        {
            // With Monday first, 3 to 9 March runs Monday to Sunday. The 5th is work-free, and so
            // are the weekend days.
            var mondayFirst = new RangeService(DayOfWeek.Monday, new[] { new DateTime(2025, 3, 5) });
            Assert.Equal(new[] { true, true, false, true, true, false, false },
                Enumerable.Range(3, 7).Select(a => mondayFirst.IsWorkDay(new Date(2025, 3, a))));
            // A work-free date matches at any time of that day.
            Assert.True(mondayFirst.IsWorkFreeDay(new DateTime(2025, 3, 5, 13, 0, 0)));
            Assert.False(mondayFirst.IsWorkFreeDay(new DateTime(2025, 3, 8)));

            // With Sunday first, the work days run Sunday to Thursday, so Thursday 6 is a work day
            // and Friday 7 and Saturday 8 are not.
            var sundayFirst = new RangeService(DayOfWeek.Sunday, new DateTime[0]);
            Assert.Equal(new[] { true, false, false }, new[] { 6, 7, 8 }.Select(a => sundayFirst.IsWorkDay(new Date(2025, 3, a))));

            Assert.Equal(3600, RangeService.GetDuration(3600, 7200));
            // The duration is end minus start, or null when the end comes before the start.
            Assert.Null(RangeService.GetDuration(7200, 3600));
        }

        [Fact]
        public void Untagged_time_is_the_active_time_no_tag_covers_by_shifted_day()
        {
            var day = new DateTime(2025, 3, 3);
            // Active time is 09:00 to 12:00, then 23:00 to 05:00 the next day; the tag covers
            // 10:00 to 11:00.
            var result = new UntaggedTimeReportResult(day,
                new[] { new Interval<DateTime>(day.AddHours(9), day.AddHours(12)), new Interval<DateTime>(day.AddHours(23), day.AddHours(29)) },
                new[] { new Interval<DateTime>(day.AddHours(10), day.AddHours(11)) });

            // With a 4-hour shift, a day runs from 04:00 to 04:00. The late span splits into 23:00
            // to 04:00 on the 3rd (offset 28 h from its midnight) and 04:00 to 05:00 on the 4th.
            // The tagged hour leaves 9 to 10 and 11 to 12.
            var byDate = result.GetUntaggedActiveIntervalsByDate(4);

            Assert.Equal(new[] { new Date(2025, 3, 3), new Date(2025, 3, 4) }, byDate.Select(a => a.Date));
            Assert.Equal(new[] { (9, 10), (11, 12), (23, 28) }, byDate[0].Intervals.Select(a => (a.Start / 3600, a.End / 3600)));
            Assert.Equal(new[] { (4, 5) }, byDate[1].Intervals.Select(a => (a.Start / 3600, a.End / 3600)));
        }
    }
}
