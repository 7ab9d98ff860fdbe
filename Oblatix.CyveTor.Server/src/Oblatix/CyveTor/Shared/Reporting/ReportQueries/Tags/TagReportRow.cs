/*
 * One tag report row, identified by its tag combination key.
 */
namespace Oblatix.CyveTor.Shared.Reporting.ReportQueries.Tags
{
    public record TagReportRow(string Key);
}
