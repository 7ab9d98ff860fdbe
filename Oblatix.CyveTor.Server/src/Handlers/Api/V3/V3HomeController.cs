using Oblatix.CyveTor.Server.Links;
using Oblatix.CyveTor.Server.Resources.V3;
using Microsoft.AspNetCore.Mvc;

namespace Oblatix.CyveTor.Server.Handlers.Api.V3
{
    /// <summary>
    /// The API's entry point with the links to its resources.
    /// </summary>
    [Route("api")]
    public class V3HomeController : Controller
    {
        [HttpGet]
        [ApiVersion(3)]
        public V3HomeResource Get([FromServices] IUris uris) => V3HomeResource.Create(uris);
    }
}
