/*
 * Screenshot image formats whose display names are looked up under ImageFormat_* keys on
 * ServerScreenshotSettingsController.
 */
using System.ComponentModel.DataAnnotations;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Settings;

public enum ImageFormat
{
	[Display(Name = "ImageFormat_Png", ResourceType = typeof(ServerScreenshotSettingsController))]
	Png,
	[Display(Name = "ImageFormat_Jpg", ResourceType = typeof(ServerScreenshotSettingsController))]
	Jpg,
	[Display(Name = "ImageFormat_Ico", ResourceType = typeof(ServerScreenshotSettingsController))]
	Ico
}
