/*
 * Which tags count as active: all of them, only the listed ones, or all except the listed ones.
 */
namespace Oblatix.CyveTor.Server.Settings;

public enum ActiveTagsType
{
	All,
	OnlyFollowing,
	AllExceptFollowing
}
