/*
 * Calendar units a report can group by, from day to year.
 */
namespace Oblatix.CyveTor.Shared.Reporting.CommonQueries
{
    public enum GroupByUnit
    {
        Day,
        Week,
        Month,
        Year
    }
}
