/*
 * Wraps the per-group results of an active days report.
 */
namespace Oblatix.CyveTor.Shared.Reporting.ReportQueries.ActiveTime
{
    public class ActiveDaysResult
    {
        public ActiveDaysGroup[] Groups { get; }

        public ActiveDaysResult(ActiveDaysGroup[] groups)
        {
            Groups = groups;
        }
    }
}
