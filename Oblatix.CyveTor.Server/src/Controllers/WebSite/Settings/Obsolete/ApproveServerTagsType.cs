/*
 * Has the same three tag-approval levels as the Settings enum of this name, but the display names
 * are resolved from ServerGeneralSettingsIndexViewModel.
 */
using System.ComponentModel.DataAnnotations;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Settings.Obsolete;

public enum ApproveServerTagsType
{
	[Display(Name = "ApproveServerTagsType_None", ResourceType = typeof(ServerGeneralSettingsIndexViewModel))]
	None,
	[Display(Name = "ApproveServerTagsType_Warn", ResourceType = typeof(ServerGeneralSettingsIndexViewModel))]
	Warn,
	[Display(Name = "ApproveServerTagsType_Strict", ResourceType = typeof(ServerGeneralSettingsIndexViewModel))]
	Strict
}
