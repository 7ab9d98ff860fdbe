/*
 * Four kinds of analytics alert, numbered upward from one.
 */
namespace Oblatix.CyveTor.Server.Handlers.WebSite.Analytics;

public enum AlertType
{
	LessThanExpectedWorktime = 1,
	LateArrival,
	EarlyLeave,
	AbsentWorkDays
}
