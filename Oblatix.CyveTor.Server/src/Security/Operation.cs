/*
 * Lists the operations that authorization checks refer to. Members take implicit values from zero
 * in declaration order, so ViewTimelines is 0 and EditServerFolders is 7. Only the first eight
 * members carry PrimaryResource labels keyed into SecurityLabels.
 */
using Oblatix.CyveTor.Server.Resources;
using JetBrains.Annotations;

namespace Oblatix.CyveTor.Server.Security;

[PublicAPI]
public enum Operation
{
	[PrimaryResource(Name = "Operation_ViewTimelines", ResourceType = typeof(SecurityLabels))]
	ViewTimelines,
	[PrimaryResource(Name = "Operation_EditServerRoles", ResourceType = typeof(SecurityLabels))]
	EditServerRoles,
	[PrimaryResource(Name = "Operation_EditTeams", ResourceType = typeof(SecurityLabels))]
	EditTeams,
	[PrimaryResource(Name = "Operation_EditTimelines", ResourceType = typeof(SecurityLabels))]
	EditTimelines,
	[PrimaryResource(Name = "Operation_EditTagCombinationLists", ResourceType = typeof(SecurityLabels))]
	EditTagCombinationLists,
	[PrimaryResource(Name = "Operation_CreateSetup", ResourceType = typeof(SecurityLabels))]
	CreateSetup,
	[PrimaryResource(Name = "Operation_EditSettings", ResourceType = typeof(SecurityLabels))]
	EditSettings,
	[PrimaryResource(Name = "Operation_EditServerFolders", ResourceType = typeof(SecurityLabels))]
	EditServerFolders,
	/// <summary>
	/// From ModifyNotAllowed onward, no member has a label attribute, and inserting a member
	/// earlier shifts every later numeric value.
	/// </summary>
	ModifyNotAllowed,
	AccessDenied,
	EditContent,
	EditWorktimeSettings,
	EditGeneralSettings,
	EditScreenshotsSettings,
	EditEmailReportsSettings,
	EditSharedReportsSettings
}
