using System;

namespace Oblatix.CyveTor.Server.Hosting
{
    /// <summary>
    /// Where the server listens, read from a URL such as "http://127.0.0.1:5080/cyvetor/".
    /// </summary>
    public class WebHostConfiguration
    {
        public string Protocol { get; }
        public string HostName { get; }
        public int PortNumber { get; }

        /// <summary>
        /// The path base without slashes, empty for none.
        /// </summary>
        public string VirtualDir { get; }

        public string Url => $"{Protocol}://{HostName}:{PortNumber}/" + (VirtualDir == string.Empty ? string.Empty : VirtualDir + "/");

        public WebHostConfiguration(string url)
        {
            var uri = new Uri(url);
            Protocol = uri.Scheme;
            HostName = uri.Host;
            PortNumber = uri.Port;
            VirtualDir = uri.AbsolutePath.Trim('/');
        }
    }
}
