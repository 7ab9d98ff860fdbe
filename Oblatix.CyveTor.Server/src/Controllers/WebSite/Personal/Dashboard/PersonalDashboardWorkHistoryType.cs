/*
 * Three states that a personal dashboard work-history entry can take.
 */
namespace Oblatix.CyveTor.Server.Controllers.WebSite.Personal.Dashboard;

public enum PersonalDashboardWorkHistoryType
{
	Ok,
	NotOk,
	Vaccation
}
