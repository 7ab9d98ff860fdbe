namespace Oblatix.CyveTor.Shared.Reporting.ReportQueries.ActiveTime
{
    /// <summary>
    /// How ActiveDaysReport groups its days.
    /// </summary>
    public static class ActiveDaysQueryType
    {
        public const int ByUser = 2;
    }
}
