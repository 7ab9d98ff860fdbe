/*
 * Exercises settings storage through the shared server fixture. One test saves two values under
 * the same scope and checks that loading every scope returns the later value. The other test
 * commits client settings through a global-scope updater, then requests versionCheck with the v3
 * vendor media type and reads the client-settings ETag header. It checks that this header differs
 * between two saved contents.
 */
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Oblatix.CyveTor.Shared.AppSettings;
using Xunit;

namespace Oblatix.CyveTor.Server.Tests.Settings
{
    /// <summary>
    /// xUnit runs the tests of one collection one after another, and they share a single
    /// ServerFixture instance.
    /// </summary>
    [Collection(ServerCollection.Name)]
    public class SettingsServerTests
    {
        private readonly ServerFixture _server;

        public SettingsServerTests(ServerFixture server)
        {
            _server = server;
        }

        [Fact]
        public async Task Settings_are_kept_in_the_database_and_updated_there()
        {
            var store = Startup.Container.Resolve<IAppSettingsStore>();
            var scope = new SettingsScope("User", "7");

            await store.SaveAsync(scope, new DynamicSettings().Update("a.b", 1), CancellationToken.None);
            // This save uses the same scope as the one above it. The assert below expects 2, so
            // this later save replaces the value rather than keeping both.
            await store.SaveAsync(scope, new DynamicSettings().Update("a.b", 2), CancellationToken.None);

            Assert.Equal(2, (await store.LoadAllAsync(CancellationToken.None))[scope].Get<int>("a.b"));
        }

        [Fact]
        public async Task Client_settings_etag_is_sent_for_the_v3_media_type_and_changes_after_a_save()
        {
            var settings = Startup.Container.Resolve<GlobalAppSettings>();
            // The local function commits before it sends the request, so the header it reads
            // reflects the content that was just saved.
            async Task<string> SaveAndGetEtagAsync(string content)
            {
                using (var updater = await settings.GetUpdaterForGlobalScopeAsync())
                {
                    updater.SetClientSettings(new Controllers.WebSite.Settings.ClientSettings(content, true));
                    await updater.CommitAsync();
                }
                using var request = new HttpRequestMessage(HttpMethod.Get, "ui-api/versionCheck");
                request.Headers.TryAddWithoutValidation("Accept", "application/vnd.cyvetor.v3+json");
                using var response = await _server.Client.SendAsync(request);
                // Single throws if the header is missing or repeated, so the test also requires
                // exactly one value.
                return response.Headers.GetValues("CyveTor-Env-ClientSettings-ETag").Single();
            }

            var first = await SaveAndGetEtagAsync("{\"tracking\":{\"trackFavicons\":true}}");
            var second = await SaveAndGetEtagAsync("{\"tracking\":{\"trackFavicons\":false}}");

            // The two contents differ only in one boolean, and even that change must produce a
            // different ETag.
            Assert.NotEqual(first, second);
        }
    }
}
