/*
 * Builds the full-size and thumbnail URLs for a captured file, which is located by timeline key
 * and environment id.
 */
using Oblatix.CyveTor.Shared.Screenshots.Storage.Entities;

namespace Oblatix.CyveTor.Server.Screenshots;

public interface IScreenshotUrlProvider
{
	string FullSizeUrl(string timelineKey, string environmentId, CaptureFile file);

	string ThumbnailUrl(string timelineKey, string environmentId, CaptureFile file);
}
