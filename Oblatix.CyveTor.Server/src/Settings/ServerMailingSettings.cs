/*
 * Holds the server's outgoing mail configuration together with its list of email report settings.
 * A default constructor fills starting values, and a copy constructor duplicates the whole tree,
 * reports included.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Oblatix.CyveTor.Server.Settings
{
    public class ServerMailingSettings
    {
        public bool MailingEnabled { get; set; }
        public string ServerUrl { get; set; }
        public string FromMail { get; set; }
        public string FromMailAddress { get; set; }
        public int PredefinedSmtpProviderId { get; set; }
        public int? Port { get; set; }
        public string HostName { get; set; }
        public bool SslEnabled { get; set; }
        public bool AuthEnabled { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public TimeSpan StartTime { get; set; } 
        
        public List<ServerMailReportSettings> MailReports { get; set; }

        /// <summary>
        /// Text fields start empty rather than null, the provider is Custom, the start time is 0:30
        /// and the report list is empty. MailingEnabled, SslEnabled and AuthEnabled start false,
        /// and ServerUrl and Port start null.
        /// </summary>
        public ServerMailingSettings()
        {
            FromMail = "";
            FromMailAddress = "";
            HostName = "";
            Username = "";
            Password = "";
            PredefinedSmtpProviderId = PredefinedSmtpProviderDic.Custom;
            StartTime = new TimeSpan(0, 30, 0);
            MailReports = new List<ServerMailReportSettings>();
        }

        public ServerMailingSettings(ServerMailingSettings origSettings)
        {
            MailingEnabled = origSettings.MailingEnabled;
            ServerUrl = origSettings.ServerUrl;
            FromMail = origSettings.FromMail;
            FromMailAddress = origSettings.FromMailAddress;
            PredefinedSmtpProviderId = origSettings.PredefinedSmtpProviderId;
            Port = origSettings.Port;
            HostName = origSettings.HostName;
            SslEnabled = origSettings.SslEnabled;
            AuthEnabled = origSettings.AuthEnabled;
            Username = origSettings.Username;
            Password = origSettings.Password;
            StartTime = origSettings.StartTime;
            // Each report is copied through its own copy constructor, so editing the copy's
            // reports leaves the original's untouched; a null MailReports on the original throws
            // here.
            MailReports = origSettings.MailReports.Select(a => new ServerMailReportSettings(a)).ToList();
        }
    }
}
