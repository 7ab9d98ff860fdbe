/*
 * A plain settings object; ServerSettingsService copies it to and from the mailing part of
 * ServerSettings, turning null strings into empty ones when reading.
 */
namespace Oblatix.CyveTor.Server.Settings
{
    /// <summary>
    /// The mail server the reports go through ("email").
    /// </summary>
    public class EmailSettings
    {
        public int SmtpProviderId { get; set; }

        public string HostName { get; set; }

        public int? Port { get; set; }

        public bool SslEnabled { get; set; }

        public bool AuthEnabled { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }

        public string FromAddress { get; set; }

        public string FromDisplayName { get; set; }
    }
}
