/*
 * Integration tests that resolve the screenshot, shared-report and team services from the running
 * program's Autofac container, write capture files into the fixture's data folder, and check the
 * results both directly and through the HTTP API. The tests belong to the shared server
 * collection, so xUnit runs them one after another against one server and one database. Most tests
 * use their own user ids so their records stay apart. One test deletes every screenshot document
 * and folder, so no test here can expect another test's screenshots to survive.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Data;
using System.Net.Http;
using Autofac;
using Newtonsoft.Json.Linq;
using Oblatix.CyveTor.Server.Screenshots;
using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Server.SharedReports;
using Oblatix.CyveTor.Shared.SystemInformation;
using Oblatix.CyveTor.Shared.Teams;
using Oblatix.CyveTor.Shared.Timelines;
using Oblatix.CyveTor.Shared.Timelines.ChangeLogs;
using Oblatix.CyveTor.Shared.Timelines.ChangeLogs.Schema;
using Oblatix.CyveTor.Shared.Users;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.DocumentDb;
using Oblatix.CyveTor.Shared.Intervals;
using Oblatix.CyveTor.Shared.Screenshots.Settings;
using Xunit;

namespace Oblatix.CyveTor.Server.Tests.Screens
{
    /// <summary>
    /// Screenshots, shared reports and teams through the started program's container and its
    /// data folder.
    /// </summary>
    [Collection(ServerCollection.Name)]
    public class ScreensTests
    {
        /// <summary>
        /// Shorthand passed wherever a service call takes a cancellation token.
        /// </summary>
        private static readonly CancellationToken None = CancellationToken.None;
        private readonly ServerFixture _server;
        /// <summary>
        /// The static container belongs to the program the collection fixture has already started,
        /// so the fixture has to exist before this field is read.
        /// </summary>
        private readonly IContainer _container = Startup.Container;

        public ScreensTests(ServerFixture server)
        {
            _server = server;
        }

        /// <summary>
        /// Builds the on-disk layout
        /// Screenshots/&lt;userId&gt;/&lt;storageId&gt;/&lt;yyyy-MM-dd&gt;/ and returns only the
        /// image path. For example, user 103 at 2024-05-06 09:00 gives 2024-05-06/090000000.jpg
        /// holding 100 bytes and 090000000_thumb.jpg holding 10 bytes, so each capture adds 110
        /// bytes.
        /// </summary>
        private string CreateCaptureFile(int userId, string storageId, DateTime time)
        {
            var directory = Path.Combine(_server.DataDir, "Screenshots", userId.ToString(), storageId, time.ToString("yyyy-MM-dd"));
            Directory.CreateDirectory(directory);
            var file = Path.Combine(directory, time.ToString("HHmmssfff") + ".jpg");
            File.WriteAllBytes(file, new byte[100]);
            File.WriteAllBytes(Path.Combine(directory, time.ToString("HHmmssfff") + "_thumb.jpg"), new byte[10]);
            return file;
        }

        [Fact]
        public async Task ScreenshotDocumentIsSavedReadFromTheCacheMovedAndDeleted()
        {
            var database = _container.Resolve<ScreenshotsDatabase>();
            var time = new DateTimeOffset(2024, 5, 6, 7, 8, 9, TimeSpan.Zero);

            // The first save for a user and environment pair creates the document and its storage
            // id.
            var saved = await database.SaveAsync("101", "env-a", time, 1, None);
            // Saving again for the same pair updates the document, and the storage id must carry
            // over unchanged.
            var again = await database.SaveAsync("101", "env-a", time.AddMinutes(1), 2, None);
            Assert.Equal(saved.StorageId, again.StorageId);

            var read = await database.GetAsync("101", "env-a", None);
            // The read must show the second save's sequence and time, not the first save's.
            Assert.Equal((2L, saved.StorageId, time.AddMinutes(1)), (read.Sequence, read.StorageId, read.ScreenshotTime));
            // The document id is derived from user and environment, so it can be rebuilt here
            // without a query.
            var id = ScreenshotDocumentDto.CreateComputedId("101", "env-a");
            var timestamp = (await _container.Resolve<DocumentDatabase>().GetTimestampsAsync<ScreenshotDocumentDto>(DocumentQuery.All.WithIds(id), None)).Single();
            // The delegate throws, so this returns only if the cache already holds the document at
            // the current timestamp and never calls the delegate.
            var cached = await _container.Resolve<ScreenshotsDatabaseCache>().GetOrUpdateDocumentAsync(id, timestamp, (a, b) => throw new InvalidOperationException(), None);
            Assert.Equal(2, cached.Sequence);

            // Moving the environment keeps the storage id, so existing capture folders stay valid,
            // and the old environment's document disappears.
            var moved = await database.ReplaceEnvironmentAsync("101", "env-a", "env-b", None);
            Assert.Equal(saved.StorageId, moved.StorageId);
            Assert.Null(await database.GetAsync("101", "env-a", None));
            Assert.Equal(2, (await database.GetAsync("101", "env-b", None)).Sequence);
            // Moving from an environment that has no document returns null rather than throwing.
            Assert.Null(await database.ReplaceEnvironmentAsync("101", "env-a", "env-c", None));
            await database.SaveAsync("101", "env-a", time, 3, None);
            // env-a has a document again and env-b is already taken, so moving into env-b has to
            // fail.
            await Assert.ThrowsAsync<InvalidOperationException>(() => database.ReplaceEnvironmentAsync("101", "env-a", "env-b", None));

            await database.DeleteAsync("101", "env-b", None);
            Assert.Null(await database.GetAsync("101", "env-b", None));
            // Only the document re-saved for env-a above remains for user 101.
            Assert.Single(await database.GetByUserAsync("101", None));
        }

        [Fact]
        public async Task DeleteServiceDeletesTheCaptureFilesInsideTheIntervalsOnly()
        {
            // The storage id comes from a real document so the files land in the folder the delete
            // service looks in.
            var document = await _container.Resolve<ScreenshotsDatabase>().SaveAsync("102", "env-a", DateTimeOffset.UtcNow, 1, None);
            var day = new DateTime(2024, 5, 6);
            // These times fall in the intervals below: 09:00 on day one and 01:00 on day two.
            var inside = new[] { CreateCaptureFile(102, document.StorageId, day.AddHours(9)), CreateCaptureFile(102, document.StorageId, day.AddDays(1).AddHours(1)) };
            // 08:00 is before the first interval. 10:00 equals its end, so surviving here shows
            // the end bound is exclusive.
            var outside = new[] { CreateCaptureFile(102, document.StorageId, day.AddHours(8)), CreateCaptureFile(102, document.StorageId, day.AddHours(10)) };

            // "env-unknown" has no document, and the call must still finish and process env-a.
            await _container.Resolve<ScreenshotsDeleteService>().DeleteScreenshotsByIntervalAsync(102, new[] { "env-a", "env-unknown" },
                new[] { new Interval<DateTime>(day.AddHours(9), day.AddHours(10)), new Interval<DateTime>(day.AddDays(1), day.AddDays(2)) }, None);

            Assert.All(inside, a => Assert.False(File.Exists(a)));
            // The thumbnail beside a deleted image is removed with it.
            Assert.False(File.Exists(inside[0].Replace(".jpg", "_thumb.jpg")));
            Assert.All(outside, a => Assert.True(File.Exists(a)));
        }
    
        [Fact]
        public async Task DiagnosticsListEachDeviceFolderWithSizeAndUserAndDeleteOne()
        {
            var database = _container.Resolve<ScreenshotsDatabase>();
            // Two environments for one user give two documents with different storage ids, and so
            // two folders.
            var kept = await database.SaveAsync("103", "env-a", DateTimeOffset.UtcNow, 1, None);
            var deleted = await database.SaveAsync("103", "env-b", DateTimeOffset.UtcNow, 1, None);
            CreateCaptureFile(103, kept.StorageId, new DateTime(2024, 5, 6, 9, 0, 0));
            CreateCaptureFile(103, deleted.StorageId, new DateTime(2024, 5, 6, 9, 0, 0));
            // This folder has no document at all, so it shows up with a null database id.
            CreateCaptureFile(103, "folder-only", new DateTime(2024, 5, 6, 9, 0, 0));
            var users = new Dictionary<int, ServerUser> { [103] = new ServerUser { UserId = 103, DisplayName = "User 103" } };
            var service = _container.Resolve<ScreenshotsDiagnosticsService>();

            var list = await service.GetScreenshotsDiagnosticsAsync(new[] { "103" }, a => "system-" + a, users, None);

            // Nulls sort as "z" so the folder without a document comes last.
            Assert.Equal(new[] { "env-a", "env-b", null }, list.OrderBy(a => a.DatabaseId ?? "z").Select(a => a.DatabaseId));
            // Each folder holds one capture of 100 + 10 bytes, and the username comes from the
            // dictionary passed in.
            Assert.All(list, a => Assert.Equal((110L, "User 103"), (a.Usage, a.Username)));
            // The device system name comes from applying the delegate to the environment id.
            Assert.Equal("system-env-a", list.Single(a => a.DatabaseId == "env-a").DeviceSystemName);

            await service.DeleteScreenshotsAsync("103", "env-b", None);
            Assert.False(Directory.Exists(list.Single(a => a.DatabaseId == "env-b").Dir));
            Assert.Null(await database.GetAsync("103", "env-b", None));
            // After the delete, env-a's folder and the document-less folder are left.
            Assert.Equal(2, (await service.GetScreenshotsDiagnosticsAsync(new[] { "103" }, a => a, users, None)).Length);

            // Documents saved without a storage id use the environment's, so two users of one
            // device share it; deleting everything deletes both.
            foreach (var userId in new[] { "104", "105" })
                await _container.Resolve<DocumentDatabase>().CreateAsync(new ScreenshotDocumentDto { UserId = userId, EnvironmentId = "env-shared" }, None);
            // Deletes every screenshot document across all users, including both env-shared ones.
            await service.DeleteScreenshotsAsync(None);
            Assert.Empty(await database.GetAllAsync(None));
        }

        /// <summary>
        /// Records each shared-report event in arrival order. Errors and completion are ignored.
        /// </summary>
        private class Observer : IObserver<SharedReportSaved>
        {
            public List<SharedReportSaved> Saved { get; } = new List<SharedReportSaved>();
            public void OnNext(SharedReportSaved value) => Saved.Add(value);
            public void OnError(Exception error) { }
            public void OnCompleted() { }
        }

        [Fact]
        public async Task SharedReportsAreSavedFoundByIdHashAndOwnerGuardedByTimestampAndDeleted()
        {
            var observer = new Observer();
            // The scope registers the observer and registers SharedReportsDatabase again, so the
            // database built here takes its dependencies from this scope and reports to this
            // test's observer only. Disposing the scope at the end drops both.
            using var scope = _container.BeginLifetimeScope(a =>
            {
                a.RegisterInstance(observer).As<IObserver<SharedReportSaved>>();
                a.RegisterType<SharedReportsDatabase>();
            });
            var database = scope.Resolve<SharedReportsDatabase>();

            var created = await database.SaveSharedReportAsync(SharedReport.CreateNew("201", "Weekly", new[] { "a" }, 1), None);
            Assert.True(created.Id > 0);
            // A newly created report raises an event with no before-state.
            Assert.Null(observer.Saved.Single().SharedReportBeforeSave);
            Assert.Equal("Weekly", (await database.GetSharedReportAsync(created.Id, None)).Name);
            Assert.Equal(created.Id, (await database.GetSharedReportByHashAsync(created.Hash, None)).Id);
            Assert.Equal(created.Id, (await database.GetSharedReportByOwnerAsync("201", None)).Single().Id);

            created.Update("Monthly", new[] { "b" }, 2);
            var updated = await database.SaveSharedReportAsync(created, None);
            Assert.Equal("Monthly", (await database.GetSharedReportAsync(created.Id, None)).Name);
            // The update event carries both the old and the new state.
            Assert.Equal(("Weekly", "Monthly"), (observer.Saved[1].SharedReportBeforeSave.Name, observer.Saved[1].SharedReportAfterSave.Name));
            // created still holds the timestamp from before the update, so saving it a second time
            // has to be refused.
            await Assert.ThrowsAsync<DBConcurrencyException>(() => database.SaveSharedReportAsync(created, None));

            await database.DeleteSharedReportAsync(updated.Id, None);
            Assert.Null(await database.GetSharedReportAsync(updated.Id, None));
            // A delete raises an event with no after-state.
            Assert.Null(observer.Saved.Last().SharedReportAfterSave);
            // Create, update and delete each raise one event, and the refused save raises none.
            Assert.Equal(3, observer.Saved.Count);
        }

        /// <summary>
        /// Every device shares environment id env-301 and differs only by name, so two calls stand
        /// for one device before and after a rename.
        /// </summary>
        private static SystemEnvironment Device(string name) => new SystemEnvironment { EnvironmentId = "env-301", DeviceName = name };

        [Fact]
        public async Task TeamWithADeviceMemberFollowsTheDeviceRename()
        {
            var teams = _container.Resolve<TeamDatabase>();
            // Member 301 is tied to device name PC-OLD, while 302 has no device.
            var team = await teams.SaveAsync(Team.CreateNew("Office", new[] { new TeamMember(301, "PC-OLD"), new TeamMember(302, null) }), None);
            var timelines = _container.Resolve<ITimelineService>();
            var timeline = await timelines.CreateTimelineAsync(CreateTimeline.ServerMaster("screens-301", null, Device("PC-OLD"), 301, "Tags",
                ChangeLogSchemas.Tag, new TimelineProperty[0], Device("PC-OLD")), None);

            // No changes are sent, yet the source device now reports the name PC-NEW.
            await timelines.AddChangesAsync(timeline, new Change[0], null, Device("PC-NEW"), false, None);

            // The renamed member comes back with the new name and now sits after the untouched
            // member.
            Assert.Equal(new[] { new TeamMember(302, null), new TeamMember(301, "PC-NEW") }, (await teams.GetAsync(team.TeamId, None)).Members);
            await timelines.DeleteTimelineAsync("screens-301", "Test", null, None); // user 301 is not a real user of the shared server
        }

        [Fact]
        public async Task ResourceNamesMapTeamIdsToNames()
        {
            var team = await _container.Resolve<TeamDatabase>().SaveAsync(Team.CreateNew("Support", new TeamMember[0]), None);

            // "999" is a missing id and "x" is not a number.
            var names = await _container.ResolveKeyed<IResourceNameProvider>(ResourceType.Team).GetResourceNamesAsync(new[] { team.TeamId.ToString(), "999", "x" }, None);

            // Both the missing id and the non-numeric id map to the same placeholder, compared in
            // the order the ids were passed.
            Assert.Equal(new[] { "Support", "(unknown team)", "(unknown team)" }, names.Values);
        }

        /// <summary>
        /// Sends the request as test user "screens-http" and throws on any non-success status.
        /// </summary>
        private async Task<JObject> GetScreenshotsResourceAsync()
        {
            var request = new HttpRequestMessage(HttpMethod.Get, "api/screenshots");
            request.Headers.Add("Test-User", "screens-http");
            var response = await _server.Client.SendAsync(request);
            return JObject.Parse(await response.EnsureSuccessStatusCode().Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task ScreenshotsResourceShowsTheSettingsAndEachEnvironmentsLastSequence()
        {
            // This first request also brings the test user into existence, which the lookup on the
            // next line depends on.
            Assert.Empty(await GetScreenshotsResourceAsync().ContinueWith(a => a.Result["environments"]));
            var user = (await _container.Resolve<IUserDatabase>().GetAsync(UserDatabaseQuery.AllNotMarkedAsDeleted.WithUserTypeAndKey("Test", "screens-http"), None)).Single();
            await _container.Resolve<ScreenshotsDatabase>().SaveAsync(user.UserId.ToString(), "env-h", DateTimeOffset.UtcNow, 7, None);

            var body = await GetScreenshotsResourceAsync();

            var settings = _container.Resolve<GlobalAppSettings>().GetSnapshot().GetScreenshotsSettings();
            // enabled and keepDays mirror the global screenshot settings, while blur is expected
            // to be false.
            Assert.Equal((settings.Enabled, settings.KeepDays, false), ((bool)body["enabled"], (int?)body["keepDays"], (bool)body["blur"]));
            // The resource exposes the sequence of the user's last save for each environment.
            Assert.Equal(7, (long)body["environments"].Single(a => (string)a["environmentId"] == "env-h")["sequence"]);
        }
    }
}
