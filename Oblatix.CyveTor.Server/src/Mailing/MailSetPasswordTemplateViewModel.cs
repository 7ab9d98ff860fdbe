namespace Oblatix.CyveTor.Server.Mailing
{
    /// <summary>
    /// SetPasswordType 0 completes a registration, 1 resets a password.
    /// </summary>
    public class MailSetPasswordTemplateViewModel : IMailTemplateViewModel
    {
        public string Subject { get; set; }

        public string TemplateName => "MailSetPassword";

        public string SetPasswordUrl { get; set; }

        public int SetPasswordType { get; set; }
    }
}
