namespace Oblatix.CyveTor.Server.Mailing
{
    /// <summary>
    /// The scheduled report mail: stat tables of the current and previous period and top groups.
    /// </summary>
    public class MailTemplateViewModel : IMailTemplateViewModel
    {
        public string Subject { get; set; }

        public string TemplateName => "MailTemplate";

        public string ServerUrl { get; set; }

        public string DashboardUrl { get; set; }

        public string Title { get; set; }

        public string Subtitle { get; set; }

        public string Period { get; set; }

        public int WeekendDays { get; set; }

        public int WorkFreeDays { get; set; }

        public int WorkTotalDays { get; set; }

        public MailTemplateTableViewModel[] Tables { get; set; }

        public MailTemplateGroupViewModel[] Groups { get; set; }
    }
}
