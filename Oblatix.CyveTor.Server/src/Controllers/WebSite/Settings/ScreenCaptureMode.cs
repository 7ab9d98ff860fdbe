/*
 * Sets whether a screenshot covers all screens, the active screen or only the active window, with
 * labels read from UserSettingsIndexViewModel keys.
 */
using System.ComponentModel.DataAnnotations;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Settings;

public enum ScreenCaptureMode
{
	[Display(Name = "ScreenCaptureMode_AllScreens", ResourceType = typeof(UserSettingsIndexViewModel))]
	AllScreens,
	[Display(Name = "ScreenCaptureMode_ActiveScreen", ResourceType = typeof(UserSettingsIndexViewModel))]
	ActiveScreen,
	[Display(Name = "ScreenCaptureMode_ActiveWindow", ResourceType = typeof(UserSettingsIndexViewModel))]
	ActiveWindow
}
