/*
 * Gives access to the entity report database behind activity reports.
 */
namespace Oblatix.CyveTor.Shared.Reporting.ActivityReport
{
    public interface IActivityReportDatabase
    {
        EntityReportDatabase EntityReportDatabase { get; }
    }
}
