/*
 * A named, linked group of items for the report mail's top groups.
 */
namespace Oblatix.CyveTor.Server.Mailing
{
    public class MailTemplateGroupViewModel
    {
        public string Name { get; set; }

        public string Url { get; set; }

        public MailTemplateGroupItemViewModel[] Items { get; set; }
    }
}
