/*
 * Lists the languages available for display by scanning the Translations folder under the content
 * root for .json files. Each file name is turned into a culture. Names that are not a known
 * culture are logged and skipped, and the result is sorted by English name.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Logging;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Settings.General
{
    public class LanguageModel
    {
        public string ShortName { get; init; }
        public string LongName { get; init; }
    }

    public class LanguagesEnumerator
    {
        private readonly IWebHostEnvironment _environment;
        private readonly ILogger<LanguagesEnumerator> _logger;

        public LanguagesEnumerator(
            IWebHostEnvironment environment,
            ILogger<LanguagesEnumerator> logger
        )
        {
            _environment = environment;
            _logger = logger;
        }

        public LanguageModel[] GetAllLanguages()
        {
            var baseDirectory = Path.Combine(_environment.ContentRootPath, "Translations");
            // The folder is read on every call, so added or removed files show up at once. A
            // missing folder makes EnumerateFiles throw DirectoryNotFoundException.
            return Directory
                .EnumerateFiles(baseDirectory)
                .Where(a => a.EndsWith(".json", StringComparison.OrdinalIgnoreCase))
                .Select(GetCultureInfo)
                .Where(a => a != null)
                .Select(a => new LanguageModel {ShortName = a.TwoLetterISOLanguageName, LongName = a.EnglishName})
                .OrderBy(a => a.LongName)
                .ToArray();
        }

        private CultureInfo GetCultureInfo(string filePath)
        {
            try
            {
                // An unknown name makes GetCultureInfo throw CultureNotFoundException. Catching it
                // here turns that into a null, which the caller filters out.
                return CultureInfo.GetCultureInfo(Path.GetFileNameWithoutExtension(filePath));
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"Culture for file '{filePath}' not found.");
                return null;
            }
        }
    }
}
