/*
 * Registers the reporting types in the container, each as one shared instance.
 * ActivityReportDatabase is reachable only through IActivityReportDatabase; the other types are
 * resolved by their own class.
 */
using Autofac;
using Oblatix.CyveTor.Server.Handlers.WebSite.Analytics;
using Oblatix.CyveTor.Shared.Reporting;
using Oblatix.CyveTor.Shared.Reporting.ActivityReport;
using Oblatix.CyveTor.Shared.Reporting.ReportQueries.RecentTags;

namespace Oblatix.CyveTor.Server.Reports
{
    /// <summary>
    /// The activity report over the timelines' change logs and the reports read from it.
    /// </summary>
    public class ReportsModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<ReportService>().SingleInstance();
            builder.RegisterType<EntityReportDatabase>().SingleInstance();
            builder.RegisterType<ActivityReportDatabase>().As<IActivityReportDatabase>().SingleInstance();
            builder.RegisterType<RangeServiceProvider>().SingleInstance();
            builder.RegisterType<ActiveDaysReport>().SingleInstance();
            builder.RegisterType<RecentTagsReport>().SingleInstance();
        }
    }
}
