/*
 * Serves the cached managed client settings JSON to authorized version-3 API clients.
 */
using Oblatix.CyveTor.Server.Settings;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.Http;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Oblatix.CyveTor.Server.Handlers.Api.V3
{
    /// <summary>
    /// The managed client settings that ClientSettingsCache holds; the middleware sends their ETag.
    /// </summary>
    [Route("api/clientsettings")]
    [Authorize]
    public class V3ClientSettingsController : Controller
    {
        /// <summary>
        /// The cached content is sent unchanged as JSON. When nothing is cached, the
        /// NotFoundException becomes a 404 through ApiExceptionFilter.
        /// </summary>
        [HttpGet]
        [ApiVersion(3)]
        public ContentResult Get([FromServices] ClientSettingsCache clientSettingsCache) =>
            Content((clientSettingsCache.CachedSettings ?? throw new NotFoundException("Client settings are not managed.")).Content, MediaTypes.ApplicationJson);
    }
}
