/*
 * Tests single-page-app serving, both over the fixture's HTTP client and through SpaFileProvider
 * called directly with a hand-made HttpContext.
 */
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Microsoft.AspNetCore.Http;
using Oblatix.CyveTor.Server.Controllers.WebSite.Settings.General;
using Oblatix.CyveTor.Server.SpaFileServing;
using Oblatix.CyveTor.Shared;
using Xunit;

namespace Oblatix.CyveTor.Server.Tests.Web
{
    [Collection(ServerCollection.Name)]
    public class SpaTests
    {
        private readonly ServerFixture _server;

        public SpaTests(ServerFixture server)
        {
            _server = server;
        }

        [Fact]
        public async Task Root_and_client_routes_get_index_html_and_files_are_served_as_stored()
        {
            // The empty path and a client route with no matching file both return index.html,
            // recognised by its base tag.
            foreach (var path in new[] { "", "some/client/route" })
                Assert.Contains("<base href=\"/\">", await _server.Client.GetStringAsync(path));
            var logo = await _server.Client.GetAsync("assets/logo64-with-border.png");
            Assert.Equal("image/png", logo.Content.Headers.ContentType.MediaType);
            // The logo bytes must equal the file on disk, so binary assets are served unchanged.
            Assert.Equal(File.ReadAllBytes(Path.Combine(FileServer.ContentFolder, "assets", "logo64-with-border.png")), await logo.Content.ReadAsByteArrayAsync());
        }

        [Fact]
        public async Task Translations_come_through_the_program_container()
        {
            // The program's container must list exactly one language, "en", and give the
            // translation cache an ETag.
            Assert.Equal("en", Assert.Single(Startup.Container.Resolve<LanguagesEnumerator>().GetAllLanguages()).ShortName);
            Assert.NotNull((await Startup.Container.Resolve<TranslationCache>().GetAsync(CancellationToken.None)).ETag);
        }

        [Fact]
        public void Index_html_gets_the_path_base_with_a_trailing_slash()
        {
            // With PathBase "/app", the served index.html must contain the base href "/app/",
            // trailing slash included.
            var accessor = new HttpContextAccessor { HttpContext = new DefaultHttpContext { Request = { PathBase = "/app" } } };
            var file = new SpaFileProvider(FileServer.ContentFolder, accessor).GetFileInfo("index.html");
            using var reader = new StreamReader(file.CreateReadStream());
            var content = reader.ReadToEnd();
            Assert.Contains("<base href=\"/app/\">", content);
            // The file's reported Length must equal the byte count of the rewritten text, not the
            // size of the file on disk.
            Assert.Equal(file.Length, reader.CurrentEncoding.GetByteCount(content));
        }
    }
}
