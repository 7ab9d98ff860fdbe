/*
 * Lists a device's screenshots in a time range by scanning its folder. Day folders whose names
 * parse as dates pick the candidate days. Each file in them becomes a CaptureFile whose time is
 * the folder's day plus the time of day in its name. Nothing is cached here, and the result is
 * wrapped in a finished task.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Shared.Intervals;
using Oblatix.CyveTor.Shared.Screenshots.Storage;
using Oblatix.CyveTor.Shared.Screenshots.Storage.Entities;
using Oblatix.CyveTor.Shared.Screenshots.Storage.Helpers;

namespace Oblatix.CyveTor.Shared.Screenshots.Caching.DayCache
{
    /// <summary>
    /// Reads a device's screenshots from its day folders.
    /// </summary>
    public class ScreenshotCacheReader
    {
        private readonly ScreenshotDeviceService _screenshotDeviceService;

        public ScreenshotCacheReader(ScreenshotDeviceService screenshotDeviceService)
        {
            _screenshotDeviceService = screenshotDeviceService;
        }

        /// <summary>
        /// The screenshots taken from range.Start up to, not including, range.End, oldest first.
        /// Files whose names are no capture time are left out.
        /// </summary>
        public Task<CaptureFile[]> GetScreenshotsInRangeAsync(int userId, string storageId, Interval<DateTime> range, CancellationToken cancellationToken)
        {
            var device = _screenshotDeviceService.GetDevice(userId, storageId);
            // A device without a folder gives an empty result instead of throwing.
            var dayDirectories = Directory.Exists(device.Directory) ? Directory.GetDirectories(device.Directory) : new string[0];
            // A day folder passes if its date is on or after range.Start's day and before
            // range.End. With a range from 10:00 on the 3rd to 09:00 on the 5th, the folders for
            // the 3rd, 4th and 5th all pass, and the capture time filter then drops files outside
            // the exact times.
            return Task.FromResult(dayDirectories
                .Select(a => (Path: a, IsDay: DateTime.TryParseExact(Path.GetFileName(a), CaptureDirectoryHelper.DateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out var day), Day: day))
                .Where(a => a.IsDay && a.Day >= range.Start.Date && a.Day < range.End)
                .SelectMany(a => Directory.GetFiles(a.Path).Select(file => CreateCaptureFile(device, a.Day, file)))
                .Where(a => a != null && a.CaptureTime >= range.Start && a.CaptureTime < range.End)
                .OrderBy(a => a.CaptureTime)
                .ToArray());
        }

        private static CaptureFile CreateCaptureFile(DeviceCaptureDirectory device, DateTime day, string file)
        {
            var name = Path.GetFileNameWithoutExtension(file);
            // NoCurrentDateDefault leaves the parsed date at its default, so only TimeOfDay is
            // used: the name 143005123 gives 14:30:05.123.
            if (!DateTime.TryParseExact(name, CaptureDirectoryHelper.TimeFormat, CultureInfo.InvariantCulture, DateTimeStyles.NoCurrentDateDefault, out var time))
            {
                return null;
            }

            return new CaptureFile
            {
                Key = device,
                CaptureDirectory = day,
                CaptureTime = day + time.TimeOfDay,
                CaptureFileName = name,
                ThumbnailFileName = name + CaptureDirectoryHelper.ThumbnailSuffix,
                FileExtension = Path.GetExtension(file)
            };
        }
    }
}
