/*
 * How finely analytics values are summed: per day or per month.
 */
namespace Oblatix.CyveTor.Server.Handlers.WebSite.Analytics;

public enum SumBy
{
	Day,
	Month
}
