namespace Oblatix.CyveTor.Shared.Reporting.ReportQueries.Tags
{
    /// <summary>
    /// One row a tag combination; TotalSeconds[row][column] its seconds in each period of TotalBy.
    /// </summary>
    public class TagReportResult
    {
        public TagReportRow[] Rows { get; }

        public long[][] TotalSeconds { get; }

        public TagReportResult(TagReportRow[] rows, long[][] totalSeconds)
        {
            Rows = rows;
            TotalSeconds = totalSeconds;
        }
    }
}
