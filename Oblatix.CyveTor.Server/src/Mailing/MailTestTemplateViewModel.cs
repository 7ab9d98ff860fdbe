/*
 * Holds what a test mail needs: its subject and the server's address.
 */
namespace Oblatix.CyveTor.Server.Mailing
{
    public class MailTestTemplateViewModel : IMailTemplateViewModel
    {
        public string Subject { get; set; }

        public string TemplateName => "MailTest";

        public string ServerUrl { get; set; }
    }
}
