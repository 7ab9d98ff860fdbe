/*
 * Serves the translation file for the configured display language from memory. It rereads the file
 * from disk only when the language, the file size or its last write time changes. Each reread
 * builds a JSON file result and an ETag derived from those same three values, so the content
 * itself is never hashed. The cached entry lives in one field of an instance registered as a
 * single instance.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Helpers;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Settings.General
{
    public class TranslationCache
    {
        private readonly GlobalAppSettings _globalAppSettings;
        private readonly IWebHostEnvironment _environment;
        /// <summary>
        /// Replaced as a whole object and copied to a local before use, so one call never mixes
        /// values from two entries.
        /// </summary>
        private TranslationCacheObject _cachedTranslationFile;

        public TranslationCache(
            GlobalAppSettings globalAppSettings,
            IWebHostEnvironment environment
        )
        {
            _globalAppSettings = globalAppSettings;
            _environment = environment;
        }

        public async Task<TranslationCacheObject> GetAsync(
            CancellationToken cancellationToken
        )
        {
            var language = _globalAppSettings.GetSnapshot().GetDisplayLanguage();

            var translationFilePath = Path.Combine(
                _environment.ContentRootPath,
                "Translations",
                language + ".json"
            );
            // A missing file makes Length throw FileNotFoundException before anything is read.
            var translationFileInfo = new FileInfo(translationFilePath);
            var cached = _cachedTranslationFile;
            // Any mismatch forces a reread, for example switching from en to de, or saving the
            // file with a new size or write time.
            if (cached == null
                || language != cached.Language
                || translationFileInfo.Length != cached.Length
                || translationFileInfo.LastWriteTimeUtc != cached.LastUpdatedUtc)
            {
                // Length and time come from the FileInfo taken before the read. A write in between
                // is therefore caught by the next call's comparison.
                var fileData = await File.ReadAllBytesAsync(translationFilePath, cancellationToken).ConfigureAwait(false);
                var translation = new FileContentResult(fileData, "application/json");
                cached = new TranslationCacheObject(
                    language,
                    translationFileInfo.Length,
                    translationFileInfo.LastWriteTimeUtc,
                    translation,
                    CreateETag(language, translationFileInfo.Length, translationFileInfo.LastWriteTimeUtc)
                );
                // Without a lock, concurrent callers may each reread. The last assignment wins,
                // but each caller still gets a complete entry.
                _cachedTranslationFile = cached;
                return cached;
            }
            else
            {
                return cached;
            }
        }

        /// <summary>
        /// Hashes the language, length and ISO 8601 time joined by newlines, then wraps the hash in
        /// quotes as an HTTP entity tag needs. The same inputs always give the same tag.
        /// </summary>
        static private string CreateETag(string language, long length, DateTime lastWriteTimeUtc)
        {
            return "\"" + HashHelper.GetHashAsBase64String(string.Join("\n", language, length, lastWriteTimeUtc.FormatIso8601())) + "\"";
        }
    }

    public class TranslationCacheObject
    {
        public string Language { get; }
        public long Length { get; }
        public DateTime LastUpdatedUtc { get; }
        public FileContentResult Translation { get; }
        public string ETag { get; }

        public TranslationCacheObject(
            string language,
            long length,
            DateTime lastUpdatedUtc,
            FileContentResult translation,
            string etag
        )
        {
            Language = language;
            Length = length;
            LastUpdatedUtc = lastUpdatedUtc;
            Translation = translation;
            ETag = etag;
        }
    }
}
