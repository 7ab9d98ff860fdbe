/*
 * Exposes the tag combination list at api/tagcombinationlist to signed-in clients on API version
 * 3: GET reads it and POST stores it, both handed straight to TagCombinationListControllerHelper.
 */
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Oblatix.CyveTor.Server.Handlers.Api;
using Oblatix.CyveTor.Server.Resources.V3;

namespace Oblatix.CyveTor.Server.Controllers.Api
{
    [Route("api/tagcombinationlist")]
    [Authorize]
    public class TagCombinationListController : Controller
    {
        private readonly TagCombinationListControllerHelper _helper;

        public TagCombinationListController(TagCombinationListControllerHelper helper)
        {
            _helper = helper;
        }

        /// <summary>
        /// getAll is optional and passed on as given, together with the HttpContext and the
        /// request's cancellation token.
        /// </summary>
        [HttpGet]
        [ApiVersion(3)]
        public Task<IActionResult> Get(bool? getAll, CancellationToken cancellationToken) =>
            _helper.GetTagCombinationListAsync(getAll, HttpContext, cancellationToken);

        [HttpPost]
        [ApiVersion(3)]
        public Task<IActionResult> Set([FromBody] V3TagCombinationListResource tagCombinationList) =>
            _helper.SetTagCombinationListAsync(tagCombinationList);
    }
}
