using System.Collections.Generic;
using System.Net.Mail;

namespace Oblatix.CyveTor.Server.Mailing
{
    /// <summary>
    /// An HTML mail with its attachments, as IMailSender sends it.
    /// </summary>
    public class Mail
    {
        public MailAddress From { get; set; }

        public List<MailAddress> To { get; } = new List<MailAddress>();

        public string Subject { get; set; }

        public string HtmlContent { get; set; }

        public List<Attachment> Attachments { get; } = new List<Attachment>();
    }
}
