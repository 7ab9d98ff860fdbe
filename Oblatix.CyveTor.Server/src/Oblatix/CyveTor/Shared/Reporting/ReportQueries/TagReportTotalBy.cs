/*
 * How long a period tag time is totalled over, from day to year.
 */
namespace Oblatix.CyveTor.Shared.Reporting.ReportQueries
{
    public enum TagReportTotalBy
    {
        Day,
        Week,
        Month,
        Year
    }
}
