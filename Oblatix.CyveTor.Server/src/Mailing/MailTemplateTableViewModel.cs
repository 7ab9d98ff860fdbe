/*
 * One titled table of the report mail, with its period, its rows and a sort position.
 */
namespace Oblatix.CyveTor.Server.Mailing
{
    public class MailTemplateTableViewModel
    {
        public string Title { get; set; }

        public string TitleUrl { get; set; }

        public string Period { get; set; }

        public int Order { get; set; }

        /// <summary>
        /// Starts as true, so a table that never sets it has trends enabled.
        /// </summary>
        public bool TrendEnabled { get; set; } = true;

        public MailTemplateTableRowViewModel[] Rows { get; set; }
    }
}
