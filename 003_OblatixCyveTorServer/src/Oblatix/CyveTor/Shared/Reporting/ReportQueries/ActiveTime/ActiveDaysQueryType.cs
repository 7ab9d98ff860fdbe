namespace Oblatix.CyveTor.Shared.Reporting.ReportQueries.ActiveTime
{
    /// <summary>
    /// How ActiveDaysReport groups its days; callers pass the number or the name.
    /// </summary>
    public static class ActiveDaysQueryType
    {
        public const int ByUser = 2;
    }
}
