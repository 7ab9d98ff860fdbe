using System;
using System.Net.Mail;

namespace Oblatix.CyveTor.Server.Mailing
{
    /// <summary>
    /// A send failed for at least one recipient; SuccessfullySentTo lists those who got the mail.
    /// </summary>
    public class MailSendException : Exception
    {
        public MailAddress[] SuccessfullySentTo { get; }

        public MailSendException(MailAddress[] successfullySentTo, Exception innerException)
            : base("Sending the mail failed: " + innerException.Message, innerException)
        {
            SuccessfullySentTo = successfullySentTo;
        }
    }
}
