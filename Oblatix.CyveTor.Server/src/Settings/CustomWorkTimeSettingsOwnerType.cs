/*
 * Whether a set of custom work time settings belongs to a user or to a team.
 */
namespace Oblatix.CyveTor.Server.Settings;

public enum CustomWorkTimeSettingsOwnerType
{
	User,
	Team
}
