/*
 * Exercises the timelines API over HTTP against the shared server fixture. Each test instance has
 * its own user name and environment id, and every request sends those in the Test-User,
 * environment id and device name headers. JSON bodies are posted with the v3 vendor media type,
 * and a response body is parsed only when it starts with "{". The tests cover creating and listing
 * timelines, posting changes guarded by the last change id, the change count limit, schema checks
 * and republishing, the server's tag timeline, access by owner versus administrator, gzip request
 * bodies, the API version check, and the links on the home and environment resources.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Oblatix.CyveTor.Server.Handlers.Api;
using Oblatix.CyveTor.Server.Security.ServerRoles;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Users;
using Xunit;

namespace Oblatix.CyveTor.Server.Tests.Timelines
{
    [Collection(ServerCollection.Name)]
    public class TimelinesApiTests
    {
        /// <summary>
        /// This media type is set on every posted JSON body.
        /// </summary>
        private const string VendorType = "application/vnd.cyvetor.v3+json";

        private readonly ServerFixture _server;
        /// <summary>
        /// A new user and environment for each test instance keep "ownedOnly" and environment
        /// filters from matching timelines created by other tests.
        /// </summary>
        private readonly string _user = "timelines-" + Guid.NewGuid().ToString("N");
        private readonly string _environmentId = Guid.NewGuid().ToString("N");

        public TimelinesApiTests(ServerFixture server)
        {
            _server = server;
        }

        [Fact]
        public async Task Client_publishes_a_timeline_and_its_changes()
        {
            var key = "usage-" + Guid.NewGuid().ToString("N");
            var (status, created) = await SendAsync(HttpMethod.Post, "api/timelines", Timeline(key, "CyveTor/ComputerUsage"));
            Assert.Equal(HttpStatusCode.OK, status);
            // The addchanges link is a relative path built from the key.
            Assert.Equal("/api/timelines/" + key + "/changes", Link(created, "cyvetor/addchanges"));
            // A new timeline has no changes yet.
            Assert.Null((string)created["lastChangeId"]);
            // The home environment is taken from the request's environment id header.
            Assert.Equal(_environmentId, (string)created["homeEnvironment"]["environmentId"]);

            // Creating a timeline with an existing key is refused with 409.
            Assert.Equal(HttpStatusCode.Conflict, (await SendAsync(HttpMethod.Post, "api/timelines", Timeline(key, "CyveTor/ComputerUsage"))).Status);

            // Filtering by key, by owner and environment, or by owner and schema each returns
            // exactly this one timeline.
            foreach (var filter in new[] { "timelineKey=" + key, "ownedOnly=true&environmentId=" + _environmentId, "ownedOnly=true&schemaName=CyveTor/ComputerUsage" })
            {
                var (_, list) = await SendAsync(HttpMethod.Get, "api/timelines?" + filter);
                Assert.Equal(new[] { key }, list["timelines"].Select(a => (string)a["timelineKey"]).ToArray());
            }
            Assert.Empty((await SendAsync(HttpMethod.Get, "api/timelines?timelineKey=" + key + "&schemaName=CyveTor/Tags")).Body["timelines"]);

            // The first batch passes no expected id and adds entities 3 and 4.
            var first = await PostChangesAsync(key, null, 2);
            Assert.Equal(HttpStatusCode.OK, first.Status);
            var firstId = (string)first.Body["lastChangeId"];
            var second = await PostChangesAsync(key, firstId, 3);
            Assert.Equal(HttpStatusCode.OK, second.Status);
            // Posting with a last change id that is no longer the latest is refused with 409.
            Assert.Equal(HttpStatusCode.Conflict, (await PostChangesAsync(key, firstId, 1)).Status);

            var (_, timeline) = await SendAsync(HttpMethod.Get, "api/timelines/" + key);
            Assert.Equal((string)second.Body["lastChangeId"], (string)timeline["lastChangeId"]);
            Assert.Equal("Ready", (string)timeline["updateState"]);

            var (_, changes) = await SendAsync(HttpMethod.Get, $"api/timelines/{key}/changes?afterChangeId={firstId}");
            // Changes after firstId are exactly the second batch, whose entity ids restart at 3.
            Assert.Equal(new[] { 3, 4, 5 }, changes["changes"].Select(a => (int)a["entityId"]).ToArray());
            Assert.Equal("Create", (string)changes["changes"][0]["changeType"]);
            Assert.Equal("work 3", (string)changes["changes"][0]["values"]["name"]);

            Assert.Equal(HttpStatusCode.OK, (await SendAsync(HttpMethod.Delete, "api/timelines/" + key)).Status);
            Assert.Equal(HttpStatusCode.NotFound, (await SendAsync(HttpMethod.Get, "api/timelines/" + key)).Status);
        }

        [Fact]
        public async Task At_most_1000_changes_are_returned()
        {
            var key = "many-" + Guid.NewGuid().ToString("N");
            await SendAsync(HttpMethod.Post, "api/timelines", Timeline(key, "CyveTor/Applications"));
            Assert.Equal(HttpStatusCode.OK, (await PostChangesAsync(key, null, 1001, "CyveTor/Applications")).Status);

            // A requested count of 5000 is capped at 1000, while a smaller count of 5 is honored.
            Assert.Equal(1000, (await SendAsync(HttpMethod.Get, $"api/timelines/{key}/changes?maxChangeCount=5000")).Body["changes"].Count());
            Assert.Equal(5, (await SendAsync(HttpMethod.Get, $"api/timelines/{key}/changes?maxChangeCount=5")).Body["changes"].Count());
        }

        [Fact]
        public async Task Unsupported_schema_gets_422_and_changes_of_another_schema_409()
        {
            // A schema the server does not support gets 422.
            Assert.Equal((HttpStatusCode)422, (await SendAsync(HttpMethod.Post, "api/timelines", Timeline("x-" + Guid.NewGuid().ToString("N"), "Other/Schema"))).Status);

            var key = "doc-" + Guid.NewGuid().ToString("N");
            await SendAsync(HttpMethod.Post, "api/timelines", Timeline(key, "CyveTor/Documents"));
            // Changes that name a different schema than the timeline's are refused with 409.
            Assert.Equal(HttpStatusCode.Conflict, (await PostChangesAsync(key, null, 1, "CyveTor/Applications")).Status);

            var settings = Startup.Container.Resolve<GlobalAppSettings>();
            using (var updater = await settings.GetUpdaterForGlobalScopeAsync())
            {
                // A zero minimum republish time lets the republish below go through immediately.
                updater.Set("general.minRepublishTime", TimeSpan.Zero);
                await updater.CommitAsync();
            }
            var republish = Timeline(key, "Other/Schema");
            republish["republish"] = true;
            // The status is kept and asserted only after the setting is deleted, so a failed
            // assert does not leave the setting behind.
            var status = (await SendAsync(HttpMethod.Post, "api/timelines", republish)).Status;
            using (var updater = await settings.GetUpdaterForGlobalScopeAsync())
            {
                updater.Delete("general.minRepublishTime");
                await updater.CommitAsync();
            }
            Assert.Equal((HttpStatusCode)422, status);
            // The refused republish leaves the existing timeline in place.
            Assert.Equal(HttpStatusCode.OK, (await SendAsync(HttpMethod.Get, "api/timelines/" + key)).Status);
        }

        [Fact]
        public async Task Tag_schema_without_key_makes_the_server_tag_timeline()
        {
            // With a null key and the Tags schema, the server assigns the key and adds an
            // editactivities link.
            var (status, created) = await SendAsync(HttpMethod.Post, "api/timelines", Timeline(null, "CyveTor/Tags"));
            Assert.Equal(HttpStatusCode.OK, status);
            Assert.NotNull(Link(created, "cyvetor/editactivities"));

            // A second tag timeline for the same user is refused with 409.
            Assert.Equal(HttpStatusCode.Conflict, (await SendAsync(HttpMethod.Post, "api/timelines", Timeline(null, "CyveTor/Tags"))).Status);
            var (listed, list) = await SendAsync(HttpMethod.Get, "api/timelines");
            Assert.Equal(HttpStatusCode.OK, listed);
            Assert.Contains((string)created["timelineKey"], list["timelines"].Select(a => (string)a["timelineKey"]));
        }

        [Fact]
        public async Task A_regular_user_reaches_only_its_own_timelines_an_administrator_every_one()
        {
            var key = "own-" + Guid.NewGuid().ToString("N");
            await SendAsync(HttpMethod.Post, "api/timelines", Timeline(key, "CyveTor/Documents"));
            var tagKey = (string)(await SendAsync(HttpMethod.Post, "api/timelines", Timeline(null, "CyveTor/Tags"))).Body["timelineKey"];
            var other = "timelines-other-" + Guid.NewGuid().ToString("N");

            // This first request as the other user also makes that user known, which the lookup
            // further down relies on.
            var (_, list) = await SendAsync(HttpMethod.Get, "api/timelines", user: other);
            Assert.DoesNotContain(key, list["timelines"].Select(a => (string)a["timelineKey"]));
            // A regular user gets 403 for reading or deleting another user's timeline, including
            // that user's tag timeline.
            foreach (var (method, url) in new[] { (HttpMethod.Get, key), (HttpMethod.Delete, key), (HttpMethod.Get, tagKey) })
                Assert.Equal(HttpStatusCode.Forbidden, (await SendAsync(method, "api/timelines/" + url, user: other)).Status);

            var otherId = (await Startup.Container.Resolve<IUserDatabase>().GetAllUsersAsync(CancellationToken.None)).Single(a => a.Username == other).UserId;
            // With the Administrator role, the same user can list and delete the foreign timeline.
            await Startup.Container.Resolve<ServerRoleDatabase>().SaveAsync(ServerRole.Administrator with { UserIds = new[] { otherId } }, CancellationToken.None);
            Assert.Contains(key, (await SendAsync(HttpMethod.Get, "api/timelines", user: other)).Body["timelines"].Select(a => (string)a["timelineKey"]));
            Assert.Equal(HttpStatusCode.OK, (await SendAsync(HttpMethod.Delete, "api/timelines/" + key, user: other)).Status);
        }

        [Fact]
        public async Task Gzip_body_is_accepted()
        {
            var key = "gzip-" + Guid.NewGuid().ToString("N");
            using var body = new MemoryStream();
            // leaveOpen keeps the MemoryStream usable. Disposing the GZipStream writes the final
            // compressed block before ToArray is called.
            using (var gzip = new GZipStream(body, CompressionMode.Compress, true))
                gzip.Write(Encoding.UTF8.GetBytes(Timeline(key, "CyveTor/ComputerUsage").ToString()));
            var content = new ByteArrayContent(body.ToArray());
            content.Headers.ContentType = MediaTypeHeaderValue.Parse(VendorType);
            content.Headers.ContentEncoding.Add("gzip");

            Assert.Equal(key, (string)(await SendAsync(HttpMethod.Post, "api/timelines", content: content)).Body["timelineKey"]);
        }

        [Fact]
        public async Task Unsupported_vendor_version_gets_415_and_version_2_the_server_version()
        {
            // Every response, including refusals, must carry the CyveTor-Env-Application header.
            async Task<HttpResponseMessage> GetApi(int version)
            {
                var request = new HttpRequestMessage(HttpMethod.Get, "api");
                request.Headers.Accept.ParseAdd($"application/vnd.cyvetor.v{version}+json");
                var response = await _server.Client.SendAsync(request);
                Assert.StartsWith("Oblatix.CyveTor.Server;", Assert.Single(response.Headers.GetValues("CyveTor-Env-Application")));
                return response;
            }

            var refused = await GetApi(2);
            Assert.Equal(HttpStatusCode.UnsupportedMediaType, refused.StatusCode);
            // Version 2 is refused with 415 and gets no Server-Version header.
            Assert.False(refused.Headers.Contains("Server-Version"));
            // What ApiConfigurationStartupService sets from api.minSupportedVersion=2.
            ApiHelper.MinSupportedApiVersion = 2;
            try
            {
                var version2 = await GetApi(2);
                // Once version 2 is allowed, its response carries Server-Version with the same
                // value as CyveTor-Server-Version.
                Assert.Equal(Assert.Single(version2.Headers.GetValues("Server-Version")), Assert.Single(version2.Headers.GetValues("CyveTor-Server-Version")));
                // A version 3 response does not include the Server-Version header.
                Assert.False((await GetApi(3)).Headers.Contains("Server-Version"));
            }
            finally
            {
                // MinSupportedApiVersion is static and shared with the other tests, so it is set
                // back to 3 even when an assert fails.
                ApiHelper.MinSupportedApiVersion = 3;
            }
        }

        [Fact]
        public async Task Home_and_environments_answer_with_links()
        {
            var (_, home) = await SendAsync(HttpMethod.Get, "api");
            Assert.Equal("/api/timelines", Link(home, "cyvetor/timelines"));
            Assert.Equal("/api/environments", Link(home, "cyvetor/environments"));

            // Posting a timeline records this test's environment from the request headers.
            await SendAsync(HttpMethod.Post, "api/timelines", Timeline("env-" + Guid.NewGuid().ToString("N"), "CyveTor/Documents"));
            var (_, environments) = await SendAsync(HttpMethod.Get, "api/environments");
            var environment = environments["environments"].Single(a => (string)a["environment"]["environmentId"] == _environmentId);
            Assert.Equal("PC-" + _user, (string)environment["environment"]["deviceName"]);
            Assert.Equal("/api/environments/" + _environmentId, Link(environment, "self"));
            Assert.Equal(HttpStatusCode.OK, (await SendAsync(HttpMethod.Get, "api/environments/" + _environmentId)).Status);
            Assert.Equal(HttpStatusCode.NotFound, (await SendAsync(HttpMethod.Get, "api/environments/none")).Status);
        }

        private static JObject Timeline(string key, string schema) => JObject.FromObject(new
        {
            timelineKey = key, name = "Timeline", schema = new { name = schema, version = "1.0" }, properties = new[] { new { name = "color", value = "red" } }
        });

        private Task<(HttpStatusCode Status, JObject Body)> PostChangesAsync(string key, string expectedLastChangeId, int count, string schema = "CyveTor/ComputerUsage")
        {
            // Entity ids start at 3 for every batch, so a count of 3 gives ids 3, 4 and 5 with
            // names "work 3" to "work 5".
            var changes = Enumerable.Range(0, count).Select(i => new { changeType = "Create", entityType = "activity", entityId = 3 + i, values = new { name = "work " + (3 + i) } });
            return SendAsync(HttpMethod.Post, $"api/timelines/{key}/changes", JObject.FromObject(new { expectedLastChangeId, schema = new { name = schema, version = "1.0" }, changes }));
        }

        private async Task<(HttpStatusCode Status, JObject Body)> SendAsync(HttpMethod method, string url, JObject body = null, HttpContent content = null, string user = null)
        {
            // An explicit content argument takes precedence over body. With neither, the request
            // has no content.
            var request = new HttpRequestMessage(method, url) { Content = content ?? (body == null ? null : new StringContent(body.ToString(), Encoding.UTF8, VendorType)) };
            request.Headers.Add("Test-User", user ?? _user);
            request.Headers.Add("CyveTor-Env-EnvironmentId", _environmentId);
            request.Headers.Add("CyveTor-Env-DeviceName", "PC-" + _user);
            var response = await _server.Client.SendAsync(request);
            var text = await response.Content.ReadAsStringAsync();
            // An empty or non-JSON response gives a null Body.
            return (response.StatusCode, text.StartsWith("{") ? JObject.Parse(text) : null);
        }

        /// <summary>
        /// Returns null when no link has the requested rel.
        /// </summary>
        private static string Link(JToken resource, string rel) => (string)resource["links"].FirstOrDefault(a => (string)a["rel"] == rel)?["href"];
    }
}
