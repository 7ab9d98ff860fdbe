/*
 * Records a client's stopwatch state in the shared ClientStateContainer, keyed by the requesting
 * user's id and the client environment. Callers whom the authorizer reports as anonymous are
 * skipped, so nothing is stored for them.
 */
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Server.ClientStates;
using Oblatix.CyveTor.Server.Resources;
using Oblatix.CyveTor.Server.Host;
using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Shared.SystemInformation;

namespace Oblatix.CyveTor.Server.Controllers.Api
{
    public class ClientStateControllerHelper
    {
        private readonly ClientStateContainer _clientStateContainer;
        private readonly RequestStore _requestStore;
        private readonly IAuthorizer _authorizer;

        public ClientStateControllerHelper(
            ClientStateContainer clientStateContainer,
            RequestStore requestStore,
            IAuthorizer authorizer)
        {
            _clientStateContainer = clientStateContainer;
            _requestStore = requestStore;
            _authorizer = authorizer;
        }

        public async Task SetClientStateContainer(StopwatchStateResource stopwatchStateResource, SystemEnvironment environment)
        {
            // Passing the ModifyNotAllowed check is read as the mark of an anonymous caller. Such
            // callers return before Set is reached, so the container only receives entries for
            // users who fail that check.
            bool isAnonymous = await _authorizer.IsAuthorizedAsync(Operation.ModifyNotAllowed, CancellationToken.None);

            if (isAnonymous)
                return;

            _clientStateContainer.Set(_requestStore.User.UserId, environment, stopwatchStateResource);
        }
    }
}
