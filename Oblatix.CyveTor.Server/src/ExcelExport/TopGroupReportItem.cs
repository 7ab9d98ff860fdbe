/*
 * One ranked row of the top-groups report.
 */
namespace Oblatix.CyveTor.Server.ExcelExport
{
    /// <summary>
    /// Seconds is the group's summed time, truncated; Percentage is its rounded share of all time.
    /// </summary>
    public record TopGroupReportItem(string DisplayName, long Seconds, int Percentage);
}
