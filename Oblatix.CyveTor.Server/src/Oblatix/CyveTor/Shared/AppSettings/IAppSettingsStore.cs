using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Oblatix.CyveTor.Shared.AppSettings
{
    /// <summary>
    /// Where the settings of each scope are kept between runs.
    /// </summary>
    public interface IAppSettingsStore
    {
        Task<Dictionary<SettingsScope, DynamicSettings>> LoadAllAsync(CancellationToken cancellationToken);

        Task SaveAsync(SettingsScope scope, DynamicSettings settings, CancellationToken cancellationToken);
    }
}
