/*
 * Holds the entity report database it is given and exposes it through IActivityReportDatabase.
 */
namespace Oblatix.CyveTor.Shared.Reporting.ActivityReport
{
    public class ActivityReportDatabase : IActivityReportDatabase
    {
        public ActivityReportDatabase(EntityReportDatabase entityReportDatabase)
        {
            EntityReportDatabase = entityReportDatabase;
        }

        public EntityReportDatabase EntityReportDatabase { get; }
    }
}
