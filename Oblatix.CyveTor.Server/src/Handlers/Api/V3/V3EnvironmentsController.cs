/*
 * Serves client environments over the version-3 API, either the full list or one by id. The
 * records come from TimelineEnvironmentDatabase and are wrapped in resources whose links IUris
 * builds.
 */
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Server.Links;
using Oblatix.CyveTor.Server.Resources.V3;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.Timelines.Diagnostics;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Oblatix.CyveTor.Server.Handlers.Api.V3
{
    /// <summary>
    /// The environments that clients reported, all or one by id.
    /// </summary>
    [Route("api/environments")]
    [Authorize]
    public class V3EnvironmentsController : Controller
    {
        private readonly TimelineEnvironmentDatabase _timelineEnvironmentDatabase;
        private readonly IUris _uris;

        public V3EnvironmentsController(TimelineEnvironmentDatabase timelineEnvironmentDatabase, IUris uris)
        {
            _timelineEnvironmentDatabase = timelineEnvironmentDatabase;
            _uris = uris;
        }

        /// <summary>
        /// Every stored environment is wrapped in a single list resource.
        /// </summary>
        [HttpGet]
        [ApiVersion(3)]
        public async Task<V3EnvironmentsResource> Get(CancellationToken cancellationToken) =>
            V3EnvironmentsResource.Create(_uris, await _timelineEnvironmentDatabase.GetAllAsync(cancellationToken));

        /// <summary>
        /// An unknown id throws NotFoundException, which ApiExceptionFilter answers with 404 and
        /// the message "Environment does not exist.".
        /// </summary>
        [HttpGet("{environmentId}")]
        [ApiVersion(3)]
        public async Task<V3EnvironmentGetResource> Get(string environmentId, CancellationToken cancellationToken) =>
            V3EnvironmentGetResource.Create(_uris, await _timelineEnvironmentDatabase.GetAsync(environmentId, cancellationToken) ?? throw new NotFoundException("Environment does not exist."));
    }
}
