  /*
   * Builds relative UI API paths for a captured screenshot and its thumbnail. Both paths share the
   * same segments: timeline key, the capture's user id, environment id and the capture directory's
   * formatted date. They differ only in the final file name.
   */
  using Oblatix.CyveTor.Shared.Screenshots.Storage.Entities;
using Oblatix.CyveTor.Shared.Screenshots.Storage.Helpers;

namespace Oblatix.CyveTor.Server.Screenshots
{
    public class ScreenshotUrlProvider : IScreenshotUrlProvider
    {
        public string FullSizeUrl(string timelineKey, string environmentId, CaptureFile file)
        {
            return "ui-api/analytics/timelines/screenshot/" + timelineKey + $"/{file.Key.UserId}/" +
                   environmentId +
                   "/" +
                   CaptureDirectoryHelper.GetFormattedDate(file.CaptureDirectory) +
                   "/" +
                   file.CaptureFileName + file.FileExtension;
        }

        public string ThumbnailUrl(string timelineKey, string environmentId, CaptureFile file)
        {
            // Same path as FullSizeUrl, but ends in the thumbnail file name while reusing the
            // capture's file extension.
            return "ui-api/analytics/timelines/screenshot/" + timelineKey + $"/{file.Key.UserId}/" +
                   environmentId +
                   "/" +
                   CaptureDirectoryHelper.GetFormattedDate(file.CaptureDirectory) +
                   "/" +
                   file.ThumbnailFileName + file.FileExtension;
        }
    }
}
