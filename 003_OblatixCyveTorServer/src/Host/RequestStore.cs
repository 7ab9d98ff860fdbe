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
    }
}
