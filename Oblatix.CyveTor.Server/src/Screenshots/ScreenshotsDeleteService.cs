/*
 * Deletes a user's screenshot capture files that fall within given time ranges, for each listed
 * environment. For each environment it looks up the screenshot record to find its storage id,
 * collects the files from the cache reader for every selection, then deletes them one at a time.
 * Environments without a record are skipped.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Shared.Intervals;
using Oblatix.CyveTor.Shared.Screenshots.Caching.DayCache;
using Oblatix.CyveTor.Shared.Screenshots.Storage.Entities;
using Oblatix.CyveTor.Shared.Screenshots.Storage;

namespace Oblatix.CyveTor.Server.Screenshots
{
    public class ScreenshotsDeleteService
    {
        private readonly ScreenshotsDatabase _screenshotsDatabase;
        private readonly ScreenshotCacheReader _screenshotCacheReader;
        private readonly ScreenshotCaptureFileService _screenshotCaptureFileService;

        public ScreenshotsDeleteService(ScreenshotsDatabase screenshotsDatabase, ScreenshotCacheReader screenshotCacheReader, ScreenshotCaptureFileService screenshotCaptureFileService)
        {
            _screenshotsDatabase = screenshotsDatabase;
            _screenshotCacheReader = screenshotCacheReader;
            _screenshotCaptureFileService = screenshotCaptureFileService;
        }

        public async Task DeleteScreenshotsByIntervalAsync(int userId, string[] environmentIds, Interval<System.DateTime>[] selections, CancellationToken cancellationToken)
        {
            //Get all screenshots in each environment and selection, delete them
            foreach (var environmentId in environmentIds)
            {
                // The integer user id is converted to the string form used as the record owner.
                var environment = await _screenshotsDatabase.GetAsync(userId.ToString(), environmentId, cancellationToken)
                    .ConfigureAwait(false);

                if (environment != null)
                {
                    var screenshotsInSelection = new List<CaptureFile>();
                    // Results are concatenated per selection as returned, so a file matched by two
                    // overlapping selections appears in the list twice.
                    foreach (var selection in selections)
                    {
                        screenshotsInSelection.AddRange(await _screenshotCacheReader.GetScreenshotsInRangeAsync(userId, environment.StorageId, selection, cancellationToken).ConfigureAwait(false));
                    }

                    // TakeWhile stops the deletions once cancellation is requested without
                    // throwing at that check; files already deleted stay deleted.
                    foreach (var screenshot in screenshotsInSelection.TakeWhile(a => !cancellationToken.IsCancellationRequested))
                    {
                        await _screenshotCaptureFileService.DeleteCaptureFileAsync(screenshot, cancellationToken).ConfigureAwait(false);
                    }
                }
            }
        }
    }
}
