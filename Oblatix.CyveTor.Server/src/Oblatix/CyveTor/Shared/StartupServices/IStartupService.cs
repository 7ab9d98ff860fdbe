using System.Threading;
using System.Threading.Tasks;

namespace Oblatix.CyveTor.Shared.StartupServices
{
    /// <summary>
    /// Started by the program once the web host listens, stopped before the host stops.
    /// </summary>
    public interface IStartupService
    {
        Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken);

        Task StopAsync(CancellationToken cancellationToken);
    }
}
