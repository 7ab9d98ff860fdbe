/*
 * Checks operations either globally or against one resource key. Answers come as a boolean, as an
 * assertion with no result, or as lists of the allowed operations or of the resource ids of a
 * given type.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Oblatix.CyveTor.Server.Security;

public interface IAuthorizer
{
	Task<bool> IsAuthorizedAsync(Operation operation, CancellationToken cancellationToken);

	Task<bool> IsAuthorizedAsync(ResourceKey resourceKey, Operation operation, CancellationToken cancellationToken);

	/// <summary>
	/// This is the only assertion overload whose cancellation token is optional.
	/// </summary>
	Task AssertAuthorizationAsync(Operation operation, CancellationToken cancellationToken = default);

	Task AssertAuthorizationAsync(ResourceKey resourceKey, Operation operation, CancellationToken cancellationToken);

	Task<Operation[]> GetAuthorizedOperationsAsync(CancellationToken cancellationToken);

	Task<Operation[]> GetAuthorizedOperationsAsync(ResourceKey resourceKey, CancellationToken cancellationToken);

	Task<string[]> GetAuthorizedResourceIdsAsync(ResourceType resourceType, Operation operation, CancellationToken cancellationToken);
}
