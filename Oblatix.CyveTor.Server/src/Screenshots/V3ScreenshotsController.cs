/*
 * Answers GET api/screenshots (API version 3) for the signed-in user. It reads the current
 * settings snapshot and the user's screenshot records. It then builds a resource that holds the
 * screenshot settings, the blur flag and, keyed by environment id, the sequence of each
 * environment's last screenshot.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Oblatix.CyveTor.Server.Handlers.Api;
using Oblatix.CyveTor.Server.Host;
using Oblatix.CyveTor.Server.Links;
using Oblatix.CyveTor.Server.Resources.V3;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Screenshots.Settings;

namespace Oblatix.CyveTor.Server.Screenshots
{
    /// <summary>
    /// The screenshots settings and, for each of the caller's environments, the sequence of its
    /// last screenshot.
    /// </summary>
    [Route("api/screenshots")]
    [Authorize]
    public class V3ScreenshotsController : Controller
    {
        private readonly IUris _uris;
        private readonly RequestStore _requestStore;
        private readonly GlobalAppSettings _globalAppSettings;
        private readonly ScreenshotsDatabase _screenshotsDatabase;

        public V3ScreenshotsController(IUris uris, RequestStore requestStore, GlobalAppSettings globalAppSettings, ScreenshotsDatabase screenshotsDatabase)
        {
            _uris = uris;
            _requestStore = requestStore;
            _globalAppSettings = globalAppSettings;
            _screenshotsDatabase = screenshotsDatabase;
        }

        [HttpGet]
        [ApiVersion(3)]
        public async Task<V3ScreenshotsResource> Get(CancellationToken cancellationToken)
        {
            var snapshot = _globalAppSettings.GetSnapshot();
            // The default [Authorize] policy only lets requests through when RequestStore has a
            // user, so User is not null here. Records are looked up by the numeric user id
            // formatted as a string.
            var documents = await _screenshotsDatabase.GetByUserAsync(_requestStore.User.UserId.ToString(), cancellationToken).ConfigureAwait(false);
            // ToDictionary throws on a repeated EnvironmentId, so each user must have one record
            // per environment.
            return V3ScreenshotsResource.Create(_uris, snapshot.GetScreenshotsSettings(), snapshot.Get<bool>("screenshots.blur"), null, null, null,
                documents.ToDictionary(a => a.EnvironmentId, a => (long?)a.Sequence));
        }
    }
}
