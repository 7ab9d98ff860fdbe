/*
 * Deletes a screenshot's image and thumbnail. Both paths are built from the device folder, the day
 * folder name and the file name, with the image's extension used for both.
 */
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Shared.Screenshots.Storage.Entities;
using Oblatix.CyveTor.Shared.Screenshots.Storage.Helpers;

namespace Oblatix.CyveTor.Shared.Screenshots.Storage
{
    public class ScreenshotCaptureFileService
    {
        /// <summary>
        /// Deletes the screenshot and its thumbnail; files already gone are skipped.
        /// </summary>
        public Task DeleteCaptureFileAsync(CaptureFile file, CancellationToken cancellationToken)
        {
            File.Delete(CaptureDirectoryHelper.GetPath(file, file.CaptureFileName));
            File.Delete(CaptureDirectoryHelper.GetPath(file, file.ThumbnailFileName));
            return Task.CompletedTask;
        }
    }
}
