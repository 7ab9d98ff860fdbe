/*
 * Treats a connection as local when both IPs are known and equal; otherwise it is local when the
 * remote IP is missing or loopback.
 */
using System.Net;
using Microsoft.AspNetCore.Http;

namespace Oblatix.CyveTor.Server.Hosting
{
    public static class ConnectionInfoExtensions
    {
        public static bool IsLocal(this ConnectionInfo connection)
        {
            return (connection.RemoteIpAddress != null && connection.LocalIpAddress != null) ? connection.RemoteIpAddress.Equals(connection.LocalIpAddress) : 
                (connection.RemoteIpAddress == null || IPAddress.IsLoopback(connection.RemoteIpAddress));
        }
    }
}
