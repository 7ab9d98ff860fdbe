/*
 * Receives a client's state on POST api/clientstate from a signed-in client on API version 3,
 * turns its environment properties into a SystemEnvironment and passes both to the helper.
 */
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Oblatix.CyveTor.Server.Handlers.Api;
using Oblatix.CyveTor.Server.Resources;
using Oblatix.CyveTor.Shared.SystemInformation;

namespace Oblatix.CyveTor.Server.Controllers.Api
{
    [Route("api/clientstate")]
    [Authorize]
    public class ClientStateController : Controller
    {
        private readonly ClientStateControllerHelper _helper;

        public ClientStateController(ClientStateControllerHelper helper)
        {
            _helper = helper;
        }

        /// <summary>
        /// The client's environment comes as loose properties; each is kept as its text.
        /// </summary>
        [HttpPost]
        [ApiVersion(3)]
        public Task Set([FromBody] ClientStateResource clientState)
        {
            var environment = new SystemEnvironment();
            // A missing environment gives an empty one; a null value stays null, and any other
            // value, such as a number, is kept as its ToString text.
            foreach (var property in clientState.ClientEnvironment ?? Enumerable.Empty<System.Collections.Generic.KeyValuePair<string, object>>())
                environment[property.Key] = property.Value?.ToString();
            return _helper.SetClientStateContainer(clientState.StopwatchState, environment);
        }
    }
}
