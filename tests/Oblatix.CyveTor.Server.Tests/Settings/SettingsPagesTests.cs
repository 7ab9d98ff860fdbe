/*
 * Drives the settings endpoints of the shared server over HTTP, acting as a named user through the
 * Test-User header. The constructor first makes the admin user exist with one request, then gives
 * that user the Administrator role through the container. SendAsync builds each request, GetAsync
 * turns the body into JSON or null, and SetGlobalAsync writes global settings directly. Tests mix
 * HTTP calls with container reads to check both what callers see and what is actually stored.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Autofac;
using Newtonsoft.Json.Linq;
using Oblatix.CyveTor.Server.Handlers.WebSite;
using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Server.Security.ServerRoles;
using Oblatix.CyveTor.Server.Users;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.SystemInformation;
using Oblatix.CyveTor.Shared.Users;
using Xunit;

namespace Oblatix.CyveTor.Server.Tests.Settings
{
    /// <summary>
    /// The settings pages over HTTP, as an administrator unless a test names another caller.
    /// </summary>
    [Collection(ServerCollection.Name)]
    public class SettingsPagesTests
    {
        private const string Admin = "settings-admin";
        private const string Regular = "settings-regular";
        private static readonly CancellationToken None = CancellationToken.None;
        private readonly ServerFixture _server;

        public SettingsPagesTests(ServerFixture server)
        {
            _server = server;
            // The request creates "settings-admin", and the Single lookup on the next line depends
            // on that.
            SendAsync(HttpMethod.Get, "ui-api/versionCheck").GetAwaiter().GetResult();
            var admin = Startup.Container.Resolve<IUserDatabase>().GetAllUsersAsync(None).GetAwaiter().GetResult().Single(a => a.Username == Admin);
            // xUnit runs the constructor before every test, and the record copy replaces the
            // role's user list with just the admin each time.
            Startup.Container.Resolve<ServerRoleDatabase>().SaveAsync(ServerRole.Administrator with { UserIds = new[] { admin.UserId } }, None).GetAwaiter().GetResult();
        }

        private Task<HttpResponseMessage> SendAsync(HttpMethod method, string path, string user = Admin, object body = null, HttpContent content = null)
        {
            // An object body is sent as JSON. Otherwise the given content, such as form data, is
            // sent unchanged.
            var request = new HttpRequestMessage(method, path) { Content = body == null ? content : new StringContent(JObject.FromObject(body).ToString(), Encoding.UTF8, "application/json") };
            // Passing a null user sends the request without any test identity.
            if (user != null)
                request.Headers.Add("Test-User", user);
            return _server.Client.SendAsync(request);
        }

        private async Task<JToken> GetAsync(string path, string user = Admin)
        {
            var text = await (await SendAsync(HttpMethod.Get, path, user)).Content.ReadAsStringAsync();
            // An empty body becomes null, which tests use to recognise that nothing was returned
            // to the caller.
            return text == "" ? null : JToken.Parse(text);
        }

        private static async Task SetGlobalAsync(string key, object value)
        {
            // The updater is disposed only after CommitAsync has written the value.
            using var updater = await Startup.Container.Resolve<GlobalAppSettings>().GetUpdaterForGlobalScopeAsync();
            updater.Set(key, value);
            await updater.CommitAsync();
        }

        [Fact]
        public async Task Client_settings_keep_overrides_and_the_forced_password_protected()
        {
            var defaults = await GetAsync("ui-api/clientsettings");
            Assert.False((bool)defaults["passwordOverride"]);
            Assert.True((bool)defaults["allowUserSettingsEdit"]);

            // The password is sent with surrounding spaces, and the saved form has them trimmed.
            await SendAsync(HttpMethod.Post, "ui-api/clientsettings", body: new { passwordOverride = true, updatePassword = true, password = " pw-1234 ", trackFaviconsOverride = true, trackFavicons = false });
            // updatePassword false keeps the password stored by the previous post.
            await SendAsync(HttpMethod.Post, "ui-api/clientsettings", body: new { passwordOverride = true, updatePassword = false, trackFaviconsOverride = true, trackFavicons = false });

            var saved = await GetAsync("ui-api/clientsettings");
            Assert.Equal("pw-1234", (string)saved["password"]);
            Assert.True((bool)saved["trackFaviconsOverride"]);
            Assert.False((bool)saved["trackFavicons"]);
            // The stored values must name the forcedPassword key but must not hold the password as
            // plain text.
            var stored = string.Join("\n", (await Startup.Container.Resolve<IAppSettingsStore>().LoadAllAsync(None)).Values.Select(a => a.Serialize()));
            Assert.Contains("forcedPassword", stored);
            Assert.DoesNotContain("pw-1234", stored);
            // A regular user gets an empty body instead of the settings.
            Assert.Null(await GetAsync("ui-api/clientsettings", Regular));
            Assert.Equal(HttpStatusCode.Forbidden, (await SendAsync(HttpMethod.Post, "ui-api/clientsettings", Regular, body: new { manageClientSettings = true })).StatusCode);
            // A start time of "xx" has to make the save fail.
            Assert.False((await SendAsync(HttpMethod.Post, "ui-api/clientsettings", body: new { trackingScheduleOverride = true, trackingScheduleWeekdays = new[] { "1" }, trackingScheduleFrom = "xx", trackingScheduleTo = "17:00" })).IsSuccessStatusCode);
        }

        [Fact]
        public async Task Clients_read_the_managed_client_settings_with_their_etag()
        {
            async Task<(HttpStatusCode Status, JObject Body, string ETag, string Hash)> GetApiAsync()
            {
                var request = new HttpRequestMessage(HttpMethod.Get, "api/clientsettings");
                request.Headers.Add("Test-User", Regular);
                // The v3 media type selects the API form of the client settings.
                request.Headers.TryAddWithoutValidation("Accept", "application/vnd.cyvetor.v3+json");
                var response = await _server.Client.SendAsync(request);
                var text = await response.Content.ReadAsStringAsync();
                return (response.StatusCode, response.IsSuccessStatusCode ? JObject.Parse(text) : null, response.Headers.TryGetValues("CyveTor-Env-ClientSettings-ETag", out var eTag) ? eTag.Single() : null, HashHelper.GetHashAsBase64String(text));
            }

            await SendAsync(HttpMethod.Post, "ui-api/clientsettings", body: new { manageClientSettings = true, passwordOverride = true, updatePassword = true, password = "pw-api" });
            var first = await GetApiAsync();
            Assert.Equal("pw-api", (string)first.Body["database"]["forcedPassword"]);
            // The ETag header equals the hash of the exact response text.
            Assert.Equal(first.Hash, first.ETag);

            await SendAsync(HttpMethod.Post, "ui-api/clientsettings", body: new { manageClientSettings = true, trackFaviconsOverride = true, trackFavicons = false });
            var second = await GetApiAsync();
            Assert.False((bool)second.Body["tracking"]["trackFavicons"]);
            // This post omits passwordOverride, so the forced password is no longer sent to
            // clients.
            Assert.Null(second.Body["database"]?["forcedPassword"]);
            Assert.NotEqual(first.ETag, second.ETag);

            await SendAsync(HttpMethod.Post, "ui-api/clientsettings", body: new { manageClientSettings = false });
            // Once management is switched off, clients get 404 instead of settings.
            Assert.Equal(HttpStatusCode.NotFound, (await GetApiAsync()).Status);
        }

        [Fact]
        public async Task License_trial_check_store_and_clear()
        {
            await SendAsync(HttpMethod.Post, "ui-api/license", body: new { licenseType = "trial" });
            Assert.Equal("trial", (string)(await GetAsync("ui-api/license"))["licenseType"]);
            // The check endpoint reports key K-1 as invalid.
            Assert.Equal("Invalid license key", (string)(await GetAsync("ui-api/license/check?licenseName=Acme&licenseKey=K-1"))["errorMessage"]);

            await SendAsync(HttpMethod.Post, "ui-api/license", body: new { licenseType = "license", licenseName = " Acme ", licenseKey = "K-1" });
            var license = await GetAsync("ui-api/license");
            // The name is trimmed and stored joined to the key by a newline.
            Assert.Equal("Acme\nK-1", Startup.Container.Resolve<GlobalAppSettings>().GetSnapshotForGlobalScope().GetClientSettings().DeserializeSettings().Licensing.License);
            Assert.Equal(("license", "Acme", "K-1"), ((string)license["licenseType"], (string)license["licenseName"], (string)license["licenseKey"]));
            Assert.Equal(JTokenType.Null, license["freeUpgradeExpirationDate"].Type);

            await SendAsync(HttpMethod.Post, "ui-api/license", body: new { licenseType = "" });
            // An empty licence type clears the licence, so the page returns an empty body.
            Assert.Null(await GetAsync("ui-api/license"));
        }

        [Fact]
        public async Task Setup_checks_users_and_hands_out_a_token_that_signs_in()
        {
            var users = Startup.Container.Resolve<IUserService>();
            // Random suffixes keep these usernames unique among the server's users.
            var locked = "setup-" + Guid.NewGuid().ToString("N").Substring(0, 8) + "@example.com";
            var active = "setup-" + Guid.NewGuid().ToString("N").Substring(0, 8) + "@example.com";
            await users.CreateUserAsync(new CyveTorUser(locked, lockSecret: "L"), None);
            await users.CreateUserAsync(new CyveTorUser(active, lockSecret: "L"), None);
            // Unlocking gives the active user the token that the settings file below must carry.
            await users.UnlockUserAsync(new CyveTorUser(active, password: "p", token: "setup-token", cookieSecret: "c", lockSecret: "L"), None);
            Assert.NotNull(await GetAsync("ui-api/setup"));
            async Task<ClientValidStatus> CheckAsync(string name) => (await GetAsync("ui-api/setup/checkUser?clientUsername=" + Uri.EscapeDataString(name))).ToObject<ClientValidStatus>();

            // Unknown and empty names are invalid, a locked user is not active, and the
            // upper-cased active name still succeeds, so the name match ignores case.
            Assert.Equal(new[] { ClientValidStatus.Invalid, ClientValidStatus.Invalid, ClientValidStatus.UserNotActive, ClientValidStatus.Success },
                new[] { await CheckAsync("nobody@example.com"), await CheckAsync(""), await CheckAsync(locked), await CheckAsync(active.ToUpperInvariant()) });

            // The server URL carries spaces that must be trimmed in the downloaded file.
            var response = await SendAsync(HttpMethod.Post, "ui-api/setup", content: new FormUrlEncodedContent(new Dictionary<string, string> { ["serverUrl"] = " http://tracker.example/ ", ["clientUsername"] = active }));
            Assert.Equal("CyveTorTrackerSettings.json", response.Content.Headers.ContentDisposition.FileName);
            var server = JObject.Parse(await response.Content.ReadAsStringAsync())["server"];
            Assert.Equal(("http://tracker.example/", "setup-token"), ((string)server["url"], (string)server["accessToken"]));
            // The older setup endpoint answers with XML rather than JSON.
            var obsolete = await SendAsync(HttpMethod.Post, "ui-api/setup-obsolete", content: new FormUrlEncodedContent(new Dictionary<string, string> { ["serverUrl"] = "http://old.example/", ["enableScreenshots"] = "true" }));
            var xml = XDocument.Load(await obsolete.Content.ReadAsStreamAsync()).Root;
            Assert.Equal(("http://old.example/", "true"), ((string)xml.Element("ServerUrl"), (string)xml.Element("EnableScreenshots")));
            await GetAsync("ui-api/versionCheck", "settings-demo");
            var demo = (await Startup.Container.Resolve<IUserDatabase>().GetAllUsersAsync(None)).Single(a => a.Username == "settings-demo");
            // The demo role grants CreateSetup together with ModifyNotAllowed.
            await Startup.Container.Resolve<ServerRoleDatabase>().SaveAsync(new ServerRole { ServerRoleId = 101, Name = "Demo", Operations = new[] { Operation.CreateSetup, Operation.ModifyNotAllowed }, UserIds = new[] { demo.UserId } }, None);
            Assert.Equal(HttpStatusCode.OK, (await SendAsync(HttpMethod.Post, "ui-api/setup-obsolete", "settings-demo", content: new FormUrlEncodedContent(new Dictionary<string, string> { ["serverUrl"] = "http://demo.example/" }))).StatusCode);
            // The demo user's post returned OK but stored nothing, so the saved URL is still the
            // one from the admin's post.
            Assert.Equal("http://old.example/", (string)(await GetAsync("ui-api/setup-obsolete"))["serverUrl"]);
            // Turning this on makes the server echo the signed-in username in a response header.
            await SetGlobalAsync("diagnostics.returnUserInHttpResponse", true);
            var request = new HttpRequestMessage(HttpMethod.Get, "api/none");
            // Signing in with the token from the settings file must resolve to the active user.
            request.Headers.Add("Authorization", "Bearer " + server["accessToken"]);
            Assert.Equal(active, (await _server.Client.SendAsync(request)).Headers.GetValues("CyveTor-Auth-Username").Single());
        }

        [Fact]
        public async Task Version_check_gives_current_and_latest_version_and_admin()
        {
            // Binding to port 0 lets the OS pick a free port, which is released and then reused
            // for the stub listener.
            var port = new TcpListener(IPAddress.Loopback, 0);
            port.Start();
            var url = $"http://127.0.0.1:{((IPEndPoint)port.LocalEndpoint).Port}/";
            port.Stop();
            using var listener = new HttpListener();
            listener.Prefixes.Add(url);
            listener.Start();
            // The stub serves the version file for one request only.
            _ = Task.Run(async () =>
            {
                var context = await listener.GetContextAsync();
                await context.Response.OutputStream.WriteAsync(File.ReadAllBytes(Path.Combine(FindRoot(), "stubs", "UpdateService", "latest.json")));
                context.Response.Close();
            });
            await SetGlobalAsync("versionCheck.url", url + "latest.json");

            var answer = await GetAsync("ui-api/versionCheck");
            // The latest version can still be null right after the URL changes, so this retries up
            // to 50 times every 100 ms, about five seconds in all.
            for (var i = 0; i < 50 && (string)answer["latestVersion"] == null; i++)
            {
                await Task.Delay(100);
                answer = await GetAsync("ui-api/versionCheck");
            }

            // The admin sees isAdmin true, and the regular user on the next line sees false.
            Assert.Equal((SystemInfo.Current.ApplicationVersionString, "99.0.0", true), ((string)answer["currentVersion"], (string)answer["latestVersion"], (bool)answer["isAdmin"]));
            Assert.False((bool)(await GetAsync("ui-api/versionCheck", Regular))["isAdmin"]);
        }

        /// <summary>
        /// Walks up from the test binaries until it reaches the folder holding the solution file,
        /// so the tests must run inside the source tree.
        /// </summary>
        private static string FindRoot()
        {
            var folder = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(folder, "CyveTorServer.sln")))
                folder = Path.GetDirectoryName(folder);
            return folder;
        }
    }
}
