using Microsoft.AspNetCore.Http;

namespace Oblatix.CyveTor.Server.Handlers.Api
{
    public static class ApiHelper
    {
        /// <summary>
        /// Requests of the clients' interface (api/...), as opposed to the web site's.
        /// </summary>
        public static bool IsApiRequest(HttpRequest request) => request.Path.StartsWithSegments("/api");

        /// <summary>
        /// Requests that the web site's scripts make; they get 401 instead of a redirect.
        /// </summary>
        public static bool IsJavascriptRequest(HttpRequest request) => request.Headers["X-Requested-With"] == "XMLHttpRequest";
    }
}
