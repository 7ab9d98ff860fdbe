/*
 * Starts the security service asynchronously and reports a startup-service result.
 */
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Shared.StartupServices;

namespace Oblatix.CyveTor.Server.Security;

public interface ISecurityService
{
	Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken);
}
