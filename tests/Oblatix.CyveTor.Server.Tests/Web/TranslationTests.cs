/*
 * Unit tests that build TranslationCache and LanguagesEnumerator directly against a throwaway
 * content root in the temp folder, without the server fixture. The constructor creates
 * Translations/en.json holding "{}", and Dispose deletes the whole folder tree. xUnit makes a new
 * instance for each test, so every test starts from its own fresh folder.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Logging.Abstractions;
using Oblatix.CyveTor.Server.Controllers.WebSite.Settings.General;
using Oblatix.CyveTor.Shared.AppSettings;
using Xunit;

namespace Oblatix.CyveTor.Server.Tests.Web
{
    public class TranslationTests : IDisposable
    {
        /// <summary>
        /// A GUID folder name keeps each instance's content root separate from every other.
        /// </summary>
        private readonly Environment _environment = new Environment { ContentRootPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")) };
        private readonly string _folder;

        public TranslationTests()
        {
            _folder = Directory.CreateDirectory(Path.Combine(_environment.ContentRootPath, "Translations")).FullName;
            File.WriteAllText(Path.Combine(_folder, "en.json"), "{}");
        }

        public void Dispose() => Directory.Delete(_environment.ContentRootPath, true);

        [Fact]
        public async Task Cache_returns_the_file_with_an_etag_that_changes_with_the_file()
        {
            var settings = new GlobalAppSettings();
            // The default display language is set to "en" so that the cache reads en.json.
            settings.Defaults = settings.Defaults.Update("display.language", "en");
            var cache = new TranslationCache(settings, _environment);

            var first = await cache.GetAsync(CancellationToken.None);
            Assert.Equal("{}"u8.ToArray(), first.Translation.FileContents);
            // While the file is unchanged, the cache returns the very same result object.
            Assert.Same(first, await cache.GetAsync(CancellationToken.None));

            // Rewriting the file must give new contents and a different ETag on the next call.
            File.WriteAllText(Path.Combine(_folder, "en.json"), "{\"a\":\"b\"}");
            var second = await cache.GetAsync(CancellationToken.None);
            Assert.Equal("{\"a\":\"b\"}"u8.ToArray(), second.Translation.FileContents);
            // The ETag begins with a double quote, the quoted form HTTP uses for entity tags.
            Assert.StartsWith("\"", second.ETag);
            Assert.NotEqual(first.ETag, second.ETag);
        }

        [Fact]
        public void Enumerator_lists_cultures_and_skips_other_names()
        {
            // A file whose name is not a culture name must be left out of the list, leaving only
            // "en" with its long name "English".
            File.WriteAllText(Path.Combine(_folder, "not a culture.json"), "{}");
            var language = Assert.Single(new LanguagesEnumerator(_environment, NullLogger<LanguagesEnumerator>.Instance).GetAllLanguages());
            Assert.Equal(("en", "English"), (language.ShortName, language.LongName));
        }

        /// <summary>
        /// A minimal IWebHostEnvironment; the code under test here only gets ContentRootPath set,
        /// and all other properties stay null.
        /// </summary>
        private class Environment : IWebHostEnvironment
        {
            public string WebRootPath { get; set; }
            public IFileProvider WebRootFileProvider { get; set; }
            public string ApplicationName { get; set; }
            public IFileProvider ContentRootFileProvider { get; set; }
            public string ContentRootPath { get; set; }
            public string EnvironmentName { get; set; }
        }
    }
}
