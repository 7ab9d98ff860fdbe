/*
 * Whether work time settings are ignored, inherited, or set as custom.
 */
namespace Oblatix.CyveTor.Server.Settings;

public enum CustomWorkTimeSetingsType
{
	Ignore,
	Inherit,
	Custom
}
