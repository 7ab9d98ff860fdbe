/*
 * Tests mail against the shared server fixture and its Autofac container. UpdateAsync commits
 * global settings. WithSmtpAsync runs a local aiosmtpd on a free port, points the email settings
 * at it, and gives the action a Mailer from a fresh scope. Once the process is killed, it parses
 * what the process printed. Test users and teams carry the per-instance _run suffix, and timelines
 * are posted over HTTP as the user named in the Test-User header.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Newtonsoft.Json;
using Oblatix.CyveTor.Server.Mailing;
using Oblatix.CyveTor.Server.Settings;
using Oblatix.CyveTor.Server.Users;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Teams;
using Oblatix.CyveTor.Shared.Users;
using Xunit;

namespace Oblatix.CyveTor.Server.Tests.Mail
{
    [Collection(ServerCollection.Name)]
    public class MailTests
    {
        private static readonly CancellationToken None = CancellationToken.None;
        private readonly ServerFixture _server;
        private readonly string _run = Guid.NewGuid().ToString("N").Substring(0, 8);

        private static GlobalAppSettings Settings => Startup.Container.Resolve<GlobalAppSettings>();

        public MailTests(ServerFixture server)
        {
            _server = server;
        }

        [Fact]
        public void MailPeriodIsTheLastWholePeriodOrWithForceTheCurrentOne()
        {
            // 13 March 2024 is a Wednesday. Without force, Current is the last whole Monday-first
            // week, 4–10 March, not the running one from the 11th, and Previous is the week
            // before.
            var week = new MailPeriod(MailReportType.Weekly, new DateTime(2024, 3, 13), DayOfWeek.Monday, false);
            Assert.Equal(Tuple.Create(new DateTime(2024, 3, 4), new DateTime(2024, 3, 10)), week.Current);
            Assert.Equal(Tuple.Create(new DateTime(2024, 2, 26), new DateTime(2024, 3, 3)), week.Previous);
            // With force, the running month counts: March, and before it February, ending on the
            // 29th because 2024 is a leap year.
            var month = new MailPeriod(MailReportType.Monthly, new DateTime(2024, 3, 13), DayOfWeek.Monday, true);
            Assert.Equal(Tuple.Create(new DateTime(2024, 3, 1), new DateTime(2024, 3, 31)), month.Current);
            Assert.Equal(Tuple.Create(new DateTime(2024, 2, 1), new DateTime(2024, 2, 29)), month.Previous);
        }

        [Fact]
        public async Task SubjectFillsTeamAndRangeKeywordsAndIsCutAt512()
        {
            Assert.Equal("Team [team] Worktime report for [range]", MailReportSubjectTemplateHelper.TeamSubjectTemplate);
            var team = await Startup.Container.Resolve<TeamDatabase>().SaveAsync(Team.CreateNew("Sales " + _run, new TeamMember[0]), None);
            using var scope = Startup.Container.BeginLifetimeScope();
            var builder = scope.Resolve<MailTemplateViewModelBuilder>();
            var date = new DateTime(2024, 3, 13);
            // Monthly on 13 March without force reports the last whole month, so [range] becomes
            // "February, 2024".
            Assert.Equal($"Team Sales {_run} Worktime report for February, 2024",
                (await builder.BuildAsync(date, MailReportType.Monthly, team.TeamId, false, MailReportSubjectTemplateHelper.TeamSubjectTemplate, None)).Subject);
            Assert.Equal("Worktime report for year 2023",
                (await builder.BuildAsync(date, MailReportType.Annual, 0, false, MailReportSubjectTemplateHelper.EveryoneSubjectTemplate, None)).Subject);
            // A 600-character template is cut to exactly 512.
            Assert.Equal(512, (await builder.BuildAsync(date, MailReportType.Annual, null, false, new string('x', 600), None)).Subject.Length);
        }

        [Fact]
        public async Task TestActivationAndResetMailsArriveAndAFailedSendIsTheUsersMailError()
        {
            var userService = Startup.Container.Resolve<IUserService>();
            var sent = await userService.CreateUserAsync(new CyveTorUser("s" + _run + "@example.com", lockSecret: "L"), None);
            var failed = await userService.CreateUserAsync(new CyveTorUser("f" + _run + "@example.com", lockSecret: "L"), None);
            await userService.SetMailErrorAsync(sent.UserId, "old", None);
            var received = await WithSmtpAsync(async mailer =>
            {
                // Only the activation and locked-user mails take the s-user's id; the four mails
                // go to a–d, so arrival order can be checked.
                await mailer.SendTestMailAsync("a@example.com", None);
                await mailer.SendActivationMailAsync(sent.UserId, "b@example.com", "lock1", None);
                await mailer.SendPasswordResetMailForForgottenPasswordAsync("c@example.com", "reset1", None);
                await mailer.SendPasswordResetMailForLockedUserAsync(sent.UserId, "d@example.com", "lock2", None);
            });
            // The SMTP process is gone by now; a just-freed port with no listener makes the next
            // send fail.
            await UpdateAsync(a => a.Set("email.port", GetFreePort()));
            using (var scope = Startup.Container.BeginLifetimeScope())
                await scope.Resolve<Mailer>().SendActivationMailAsync(failed.UserId, "e@example.com", "lock3", None);

            Assert.Equal(new[] { "a", "b", "c", "d" }.Select(a => a + "@example.com"), received.Select(a => a.To));
            // The failed send leaves its mail's subject, the activation mail's, as the user's
            // MailError.
            Assert.Equal("CyveTor Server - Complete user registration", (await userService.GetAsync(new CyveTorUser(failed.Username), None)).MailError);
            // The s-user's "old" error was cleared by its successful sends.
            Assert.Null((await userService.GetAsync(new CyveTorUser(sent.Username), None)).MailError);
        }

        /// <summary>
        /// The scheduler sends a weekly team report due since midnight, the monthly part of a report
        /// last sent a month ago (not its annual part, sent this year) and the annual part of one
        /// last sent a year ago (not its monthly part, sent today).
        /// </summary>
        [Fact]
        public async Task ScheduledReportsGoOutOnceWhenDueAndAfterTheirTimeOfDay()
        {
            // With the configured first day of week and no force, week.Current is the last whole
            // week and week.Previous is the one before it.
            var week = new MailPeriod(MailReportType.Weekly, DateTime.Now, Settings.GetSnapshot().GetGeneralFirstDayOfWeek(), false);
            var alice = "A-" + _run;
            var bob = "B-" + _run;
            // Both work 09-17 on the work days of both weeks, Bob not the first; Alice is away 12-13; Alice edits 2 h, Bob browses 1 h, Alice tags 1 h.
            foreach (var user in new[] { alice, bob })
            {
                var start = week.Previous.Item1;
                // Indexes 0–13 count from the first day of the previous week. a % 7 < 5 keeps five
                // days of each week, 10 in all, and Bob also loses index 0, leaving 9.
                var days = Enumerable.Range(0, 14).Where(a => a % 7 < 5 && (user == alice || a > 0)).Select(a => DateTime.SpecifyKind(start.AddDays(a), DateTimeKind.Utc)).ToArray();
                // Active time: Alice 9–12 and 13–17, 7 h with a 1 h gap; Bob 9–17, 8 h.
                await PostTimelineAsync(user, "CyveTor/ComputerUsage", days.Append(new DateTime(2025, 1, 6, 0, 0, 0, DateTimeKind.Utc))
                    .SelectMany(a => user == alice ? new[] { (a.AddHours(9), a.AddHours(12)), (a.AddHours(13), a.AddHours(17)) } : new[] { (a.AddHours(9), a.AddHours(17)) }), "Active");
                await PostTimelineAsync(user, "CyveTor/Applications", days.Select(a => (a.AddHours(9), a.AddHours(user == alice ? 11 : 10))), user == alice ? "Editor" : "Browser");
                if (user == alice)
                    await PostTimelineAsync(user, "CyveTor/Tags", days.Select(a => (a.AddHours(13), a.AddHours(14))), "Project X");
            }
            var users = await Startup.Container.Resolve<IUserDatabase>().GetAllUsersAsync(None);
            var team = await Startup.Container.Resolve<TeamDatabase>().SaveAsync(Team.CreateNew("Team " + _run, users.Where(a => a.Username == alice || a.Username == bob).Select(a => new TeamMember(a.UserId, null)).ToArray()), None);
            var lastYear = new DateTime(DateTime.Today.Year - 1, 6, 1);
            // AddDays(1 - Day) goes to the 1st, then one day back gives the previous month's last
            // day, e.g. 29 February on 13 March 2024.
            var lastMonth = DateTime.Today.AddDays(1 - DateTime.Today.Day).AddDays(-1);

            // finally clears the reports so none stays scheduled after this test, whether it
            // passes or fails.
            try
            {
                var received = await WithSmtpAsync(async mailer =>
                {
                    await UpdateAsync(updater =>
                    {
                        updater.SetEmailReportingReports(new[]
                        {
                            Report("weekly", true, false, false, team.TeamId, MailReportSubjectTemplateHelper.TeamSubjectTemplate, TimeSpan.Zero),
                            Report("monthly", false, true, true, 0, "M [range]", TimeSpan.Zero),
                            Report("annual", false, true, true, 0, "A [range]", TimeSpan.Zero)
                        });
                        // No state exists for "weekly" yet; the wait below watches for one to
                        // appear.
                        updater.SetEmailReportingStateReports(new[]
                        {
                            new EmailReportState { Id = "monthly", MonthlyLastSent = lastMonth, YearlyLastSent = new DateTime(DateTime.Today.Year, 1, 1) },
                            new EmailReportState { Id = "annual", MonthlyLastSent = DateTime.Today, YearlyLastSent = lastYear }
                        });
                    });
                    // The scheduler's period is set at start (a minute here); this waits for its run.
                    for (var i = 0; i < 180 && Settings.GetSnapshot().GetEmailReportingStateReports().All(a => a.Id != "weekly"); i++)
                        await Task.Delay(500);
                    var states = Settings.GetSnapshot().GetEmailReportingStateReports().ToDictionary(a => a.Id);
                    Assert.All(new[] { states["weekly"].WeeklyLastSent, states["monthly"].MonthlyLastSent, states["annual"].YearlyLastSent }, a => Assert.Equal(DateTime.Today, a?.Date));

                    // Runs again by hand right after the scheduler; nothing is due any more, so no
                    // mail should go out twice.
                    await mailer.SendMailsAsync(None);
                    // "later" is due only from 23:59, so before then this run is expected to send
                    // nothing.
                    await UpdateAsync(a => a.SetEmailReportingReports(new[] { Report("later", true, false, false, team.TeamId, "L [range]", new TimeSpan(23, 59, 0)) }));
                    await mailer.SendMailsAsync(None);
                });

                // Uses invariant culture, e.g. "week Mon, Mar 04, 2024 - Sun, Mar 10, 2024".
                var range = FormattableString.Invariant($"week {week.Current.Item1:ddd, MMM dd, yyyy} - {week.Current.Item2:ddd, MMM dd, yyyy}");
                // Sorted, so send order does not matter; there are exactly three mails, none sent
                // twice and none for "later".
                Assert.Equal(new[] { $"A year {lastYear.Year}", FormattableString.Invariant($"M {lastMonth:MMMM, yyyy}"), $"Team Team {_run} Worktime report for {range}" },
                    received.Select(a => a.Subject).OrderBy(a => a));
                var body = received.Single(a => a.Subject.StartsWith("Team")).Body;
                // Current week: 5 + 5 = 10 of 10 days, 100%. Previous week: Bob misses one day,
                // giving 9 days, 90%, and one day absent.
                Assert.Contains("User attendance 100.0% 90.0% +10.0% Days worked 10d 9d +1d Days absent 0d 1d -1d", body);
                // 8 h per worked day: 10 × 8 = 80 and 9 × 8 = 72.
                Assert.Contains("Total work hours 80:00 72:00 +8:00", body);
                Assert.Contains("Trend Start time 9:00 AM 9:00 AM 0:00 End time 5:00 PM 5:00 PM 0:00", body);
                // Alice is active 7 h and away 1 h a day, Bob 8 h and 0. Current week: (35 + 40) /
                // 10 = 7:30 active and 5 / 10 = 0:30 away. Previous week: (35 + 32) / 9 ≈ 7:26 and
                // 5 / 9 h ≈ 0:33. Alice's daily gaps give 0.5 and 0.6 interruptions a day.
                Assert.Contains("Active 7:30 7:26 +0:03 Away 0:30 0:33 -0:03 Interruptions per day 0.5 0.6 -0.1", body);
                Assert.Contains($"Least away {bob} 0:00 {bob} 0:00", body);
                // Current week: Editor 5 × 2 h = 10 h and Browser 5 × 1 h = 5 h, 67% and 33% of 15
                // h in category Work; Project X 5 × 1 h.
                Assert.Contains("Applications Editor 10.0h 67% Browser 5.0h 33% Websites Categories Work 15.0h 100% Tags Project X 5:00 100%", body);
            }
            finally
            {
                await UpdateAsync(a => a.SetEmailReportingReports(new EmailReport[0]));
            }
        }

        private static EmailReport Report(string id, bool weekly, bool monthly, bool yearly, int teamId, string subject, TimeSpan timeOfDay) =>
            new EmailReport { Id = id, IsWeeklySelected = weekly, IsMonthlySelected = monthly, IsYearlySelected = yearly, TeamId = teamId, Subject = subject, TimeOfDay = timeOfDay, Recipients = new[] { id + "@example.com" } };

        // A timeline of the user with one group and an activity of it for each interval.
        private async Task PostTimelineAsync(string user, string schemaName, IEnumerable<(DateTime Start, DateTime End)> intervals, string groupKey)
        {
            var schema = new { name = schemaName, version = "1.0" };
            // Group 1 (category Work), group list 1 holding it, and one activity per interval with
            // ids from 1, all on group list 1.
            var changes = new List<object> { Change("group", 1, new { key = groupKey, category = "Work" }), Change("groupList", 1, new { groupIds = new[] { 1 } }) };
            changes.AddRange(intervals.Select((a, i) => Change("activity", i + 1, new { startTime = a.Start, endTime = a.End, groupListId = 1 })));
            // Tags timelines are sent without a timelineKey and others with a new GUID; the
            // changes use the key the response returns.
            var timeline = await SendAsync(user, "api/timelines", new { timelineKey = schemaName.EndsWith("Tags") ? null : Guid.NewGuid().ToString("N"), name = schemaName, schema });
            await SendAsync(user, $"api/timelines/{Newtonsoft.Json.Linq.JObject.Parse(timeline)["timelineKey"]}/changes", new { schema, changes });
        }

        private static object Change(string entityType, int id, object values) => new { changeType = "Create", entityType, entityId = id, values };

        private async Task<string> SendAsync(string user, string url, object body)
        {
            using var request = new HttpRequestMessage(HttpMethod.Post, url) { Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json") };
            request.Headers.Add("Test-User", user);
            request.Headers.Add("CyveTor-Env-EnvironmentId", "env-" + user);
            request.Headers.Add("CyveTor-Env-DeviceName", "pc-" + user);
            using var response = await _server.Client.SendAsync(request);
            var text = await response.Content.ReadAsStringAsync();
            Assert.True(response.IsSuccessStatusCode, text);
            return text;
        }

        // Runs the action with mail going to a fresh aiosmtpd; returns the mails it got.
        private static async Task<ReceivedMail[]> WithSmtpAsync(Func<Mailer, Task> action)
        {
            var port = GetFreePort();
            // -u keeps stdout unbuffered, so every mail printed is in the output when the process
            // is killed.
            using var smtp = Process.Start(new ProcessStartInfo("/usr/bin/python3", $"-u -m aiosmtpd -n -l 127.0.0.1:{port}") { RedirectStandardOutput = true });
            try
            {
                var output = smtp.StandardOutput.ReadToEndAsync();
                await Task.Delay(1500);
                await UpdateAsync(a => { a.Set("email.hostName", "127.0.0.1"); a.Set("email.fromAddress", "server@example.com"); a.Set("email.port", port); });
                using var scope = Startup.Container.BeginLifetimeScope();
                await action(scope.Resolve<Mailer>());
                smtp.Kill();
                return Parse(await output);
            }
            finally
            {
                if (!smtp.HasExited)
                    smtp.Kill();
            }
        }

        // The mails aiosmtpd printed, the body without tags and with spaces squeezed.
        private static ReceivedMail[] Parse(string output) => output.Replace("\r", "").Split("---------- MESSAGE FOLLOWS ----------").Skip(1).Select(message =>
        {
            var parts = message.TrimStart().Split("\n\n", 2);
            // Folded lines (a newline plus whitespace) are joined first. Each line maps the name
            // before its first colon to the trimmed rest, and a repeated name throws.
            var headers = Regex.Replace(parts[0], @"\n\s+", " ").Split('\n').ToDictionary(a => a.Substring(0, a.IndexOf(':')), a => a.Substring(a.IndexOf(':') + 1).Trim());
            // Adjacent encoded words are joined, then each =?charset?B|Q?text?= is decoded: B as
            // Base64, Q as quoted-printable with _ as space, both read as UTF-8 whatever the
            // charset.
            var subject = Regex.Replace(Regex.Replace(headers["Subject"], @"\?=\s+=\?", "?==?"), @"=\?[^?]+\?([BbQq])\?([^?]*)\?=", m => m.Groups[1].Value.ToUpper() == "B"
                ? Encoding.UTF8.GetString(Convert.FromBase64String(m.Groups[2].Value)) : DecodeQuotedPrintable(m.Groups[2].Value.Replace('_', ' ')));
            // The body is quoted-printable decoded, its tags are turned into spaces, whitespace
            // runs are squeezed, and HTML entities are decoded; the body assertions match this
            // flattened text.
            return new ReceivedMail(headers["To"], subject, WebUtility.HtmlDecode(Regex.Replace(Regex.Replace(DecodeQuotedPrintable(parts[1]), "<[^>]*>", " "), @"\s+", " ")));
        }).ToArray();

        /// <summary>
        /// Soft breaks (=\n) are dropped and each uppercase =XX becomes a char 0–255. Latin1 maps
        /// those chars back to bytes, which are read as UTF-8, so "=C3=A9" gives "é".
        /// </summary>
        private static string DecodeQuotedPrintable(string text) => Encoding.UTF8.GetString(Encoding.Latin1.GetBytes(
            Regex.Replace(Regex.Replace(text, "=\n", ""), "=([0-9A-F]{2})", m => ((char) Convert.ToByte(m.Groups[1].Value, 16)).ToString())));

        private record ReceivedMail(string To, string Subject, string Body);

        private static async Task UpdateAsync(Action<IGlobalAppSettingsUpdater> update)
        {
            using var updater = await Settings.GetUpdaterForGlobalScopeAsync(None);
            update(updater);
            await updater.CommitAsync(None);
        }

        /// <summary>
        /// Port 0 lets the system choose; stopping the listener frees the port for the next user.
        /// </summary>
        private static int GetFreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint) listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
