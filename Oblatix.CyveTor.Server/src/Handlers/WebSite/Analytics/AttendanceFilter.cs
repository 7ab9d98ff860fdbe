/*
 * Whether an attendance view shows every entry or only absent ones.
 */
namespace Oblatix.CyveTor.Server.Handlers.WebSite.Analytics;

public enum AttendanceFilter
{
	All,
	Absent
}
