/*
 * Registers the report mailing with Autofac: the mailer, its view model and link builders, the
 * report services it draws on, SMTP as the IMailSender, and the scheduling startup service.
 */
using Autofac;
using Oblatix.CyveTor.Server.ExcelExport;
using Oblatix.CyveTor.Server.Handlers.WebSite.Analytics;
using Oblatix.CyveTor.Server.Web;
using Oblatix.CyveTor.Shared.Reporting.ReportQueries.LastActiveTime;
using Oblatix.CyveTor.Shared.Reporting.ReportQueries.Tags;
using Oblatix.CyveTor.Shared.StartupServices;

namespace Oblatix.CyveTor.Server.Mailing
{
    public class MailingModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            // Types given no lifetime get Autofac's default, a new instance on each resolve.
            builder.RegisterType<Mailer>();
            builder.RegisterType<MailTemplateViewModelBuilder>();
            builder.RegisterType<MailUrlBuilder>();
            builder.RegisterType<AnalyticsService>();
            builder.RegisterType<LastActiveTimeReport>();
            builder.RegisterType<TagReports>();
            builder.RegisterType<TopGroupsReportService>();
            builder.RegisterType<SmtpMailSender>().As<IMailSender>();
            // One renderer is shared by every resolve.
            builder.RegisterType<RazorViewToStringRenderer>().SingleInstance();
            // Single instance, so the object that StartAsync starts is the same one that StopAsync
            // stops.
            builder.RegisterType<MailerStartupService>().As<IStartupService>().SingleInstance();
        }
    }
}
