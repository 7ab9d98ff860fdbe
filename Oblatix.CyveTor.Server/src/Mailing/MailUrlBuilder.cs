using System;
using Oblatix.CyveTor.Shared.AppSettings;

namespace Oblatix.CyveTor.Server.Mailing
{
    /// <summary>
    /// Links that mails carry, on the address the server is reached at.
    /// </summary>
    public class MailUrlBuilder
    {
        private readonly GlobalAppSettings _globalAppSettings;

        public MailUrlBuilder(GlobalAppSettings globalAppSettings)
        {
            _globalAppSettings = globalAppSettings;
        }

        public string GetServerUrl() => _globalAppSettings.GetSnapshot().GetActualServerUrl().TrimEnd('/');

        /// <summary>
        /// Type 0 opens the registration page, 1 the password reset page, each with the secret.
        /// </summary>
        public string GetSetPasswordUrl(string secret, int type) =>
            GetServerUrl() + (type == 0 ? "/#/completeRegistration" : "/#/resetPassword") + "?secret=" + Uri.EscapeDataString(secret);
    }
}
