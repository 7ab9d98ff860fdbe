/*
 * Finds Windows users by name or by security identifier, either of which may return null, and
 * fetches display names asynchronously.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Oblatix.CyveTor.Server.Users;

public interface IWindowsUserFinder
{
	WindowsUser? Find(string username);

	WindowsUser? FindBySecurityId(string securityIdentifier);

	Task<string?> GetDisplayNameAsync(string securityIdentifier, CancellationToken cancellationToken);
}
