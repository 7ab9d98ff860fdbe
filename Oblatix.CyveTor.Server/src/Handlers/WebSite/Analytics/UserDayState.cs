/*
 * Five states into which analytics can classify a user's day.
 */
namespace Oblatix.CyveTor.Server.Handlers.WebSite.Analytics;

public enum UserDayState
{
	Active,
	Away,
	Vacation,
	Sick,
	Unknown
}
