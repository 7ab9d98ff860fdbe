/*
 * Where active time comes from: computer usage, tags, or both.
 */
namespace Oblatix.CyveTor.Server.Settings;

public enum ActiveTimeSource
{
	ComputerUsage,
	Tag,
	Both
}
