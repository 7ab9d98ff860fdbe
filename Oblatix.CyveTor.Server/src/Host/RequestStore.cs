using Oblatix.CyveTor.Shared.SystemInformation;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Host
{
    /// <summary>
    /// What is known about the current request: its user, set by UserMiddleware (null when the
    /// caller is anonymous). One instance per request scope.
    /// </summary>
    public class RequestStore
    {
        public ServerUser User { get; set; }

        /// <summary>
        /// The environment the client reports in its CyveTor-Env-Xxx headers on api/ requests;
        /// null when it reports none.
        /// </summary>
        public SystemEnvironment Environment { get; set; }
    }
}
