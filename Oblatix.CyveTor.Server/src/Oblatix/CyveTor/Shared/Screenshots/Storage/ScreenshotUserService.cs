/*
 * Deletes a user's screenshot folder. Its path comes from ScreenshotDeviceService, so it matches
 * the folder where devices are listed. A missing folder is skipped, so calling this again does
 * nothing.
 */
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Oblatix.CyveTor.Shared.Screenshots.Storage
{
    public class ScreenshotUserService
    {
        private readonly ScreenshotDeviceService _screenshotDeviceService;

        public ScreenshotUserService(ScreenshotDeviceService screenshotDeviceService)
        {
            _screenshotDeviceService = screenshotDeviceService;
        }

        /// <summary>
        /// Removes the user's folder with whatever is left in it.
        /// </summary>
        public Task DeleteUserAsync(int userId, CancellationToken cancellationToken)
        {
            var directory = _screenshotDeviceService.GetUserDirectory(userId);
            if (Directory.Exists(directory))
            {
                // The delete is recursive, so every device folder inside goes too.
                Directory.Delete(directory, true);
            }
            return Task.CompletedTask;
        }
    }
}
