/*
 * The attendance outcome: active, absent, or no data to decide.
 */
namespace Oblatix.CyveTor.Server.Handlers.WebSite.Analytics;

public enum AttendanceStatus
{
	Active,
	Absent,
	NoData
}
