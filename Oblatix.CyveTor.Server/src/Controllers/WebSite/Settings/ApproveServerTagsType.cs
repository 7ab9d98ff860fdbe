/*
 * Three levels for approving server tags. The Display attribute labels each level by looking up
 * its ApproveServerTagsType_* key on SettingsIndexViewModel.
 */
using System.ComponentModel.DataAnnotations;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Settings;

public enum ApproveServerTagsType
{
	[Display(Name = "ApproveServerTagsType_None", ResourceType = typeof(SettingsIndexViewModel))]
	None,
	[Display(Name = "ApproveServerTagsType_Warn", ResourceType = typeof(SettingsIndexViewModel))]
	Warn,
	[Display(Name = "ApproveServerTagsType_Strict", ResourceType = typeof(SettingsIndexViewModel))]
	Strict
}
