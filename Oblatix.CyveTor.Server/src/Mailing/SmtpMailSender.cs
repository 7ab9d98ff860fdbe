/*
 * Sends a Mail as one message per distinct recipient through one SmtpClient built from a settings
 * snapshot, so each message names only its own recipient. A failed recipient either stops the send
 * at once or is recorded while the rest are still tried. In both cases MailSendException lists who
 * already got the mail.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Shared.AppSettings;

namespace Oblatix.CyveTor.Server.Mailing
{
    /// <summary>
    /// Sends each recipient its own copy over SMTP to the server the "email" settings name.
    /// </summary>
    public class SmtpMailSender : IMailSender
    {
        private readonly GlobalAppSettings _globalAppSettings;

        public SmtpMailSender(GlobalAppSettings globalAppSettings)
        {
            _globalAppSettings = globalAppSettings;
        }

        public async Task SendAsync(Mail mail, bool throwOnFirstError, CancellationToken cancellationToken)
        {
            // Without email settings the call throws before any recipient is tried.
            var settings = _globalAppSettings.GetSnapshot().GetEmail() ?? throw new InvalidOperationException("No mail server is set.");
            // Port 25 is used when none is set.
            using var client = new SmtpClient(settings.HostName, settings.Port ?? 25) { EnableSsl = settings.SslEnabled };
            if (settings.AuthEnabled)
                client.Credentials = new NetworkCredential(settings.Username, settings.Password);

            var sentTo = new List<MailAddress>();
            Exception error = null;
            // Duplicates in To, as MailAddress equality sees them, get one mail.
            foreach (var recipient in mail.To.Distinct())
            {
                try
                {
                    // Disposing the message after each send also disposes its attachments.
                    using var message = CreateMessage(mail, recipient);
                    await client.SendMailAsync(message, cancellationToken).ConfigureAwait(false);
                    sentTo.Add(recipient);
                }
                catch (Exception e) when (e is SmtpException || e is InvalidOperationException || e is System.IO.IOException)
                {
                    // Only SMTP, invalid-operation and IO errors count as a recipient failure. Any
                    // other exception, cancellation included, leaves at once without a
                    // MailSendException.
                    if (throwOnFirstError)
                        throw new MailSendException(sentTo.ToArray(), e);
                    // Keeps only the first error; later recipients are still tried, and sentTo
                    // grows with each success.
                    error ??= e;
                }
            }

            // For example, with three recipients where only the second fails, the first and third
            // get the mail and SuccessfullySentTo lists those two.
            if (error != null)
                throw new MailSendException(sentTo.ToArray(), error);
        }

        private static MailMessage CreateMessage(Mail mail, MailAddress recipient)
        {
            var message = new MailMessage { From = mail.From, Subject = mail.Subject, Body = mail.HtmlContent, IsBodyHtml = true };
            message.To.Add(recipient);
            foreach (var attachment in mail.Attachments)
            {
                // This constructor treats FileName as a file path and opens that file; ContentType
                // sets its media type.
                var item = new System.Net.Mail.Attachment(attachment.FileName, attachment.ContentType) { ContentId = attachment.ContentId };
                // Inline marks the part for display in the body where the HTML refers to it by
                // "cid:".
                item.ContentDisposition!.Inline = attachment.IsInline;
                message.Attachments.Add(item);
            }
            return message;
        }
    }
}
