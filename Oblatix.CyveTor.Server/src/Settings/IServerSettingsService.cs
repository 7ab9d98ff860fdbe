/*
 * Loads and saves the whole server settings object asynchronously.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Oblatix.CyveTor.Server.Settings;

public interface IServerSettingsService
{
	Task<ServerSettings> GetAsync(CancellationToken cancellationToken);

	Task SaveAsync(ServerSettings settings, CancellationToken cancellationToken);
}
