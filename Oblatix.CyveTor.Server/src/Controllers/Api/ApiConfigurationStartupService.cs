/*
 * Sets the static minimum and maximum supported API versions on ApiHelper from the global app
 * settings when the service starts. Each bound is read separately, so either one can be overridden
 * on its own. Stopping holds nothing to release and completes at once.
 */
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Server.Handlers.Api;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.StartupServices;

namespace Oblatix.CyveTor.Server.Controllers.Api
{
    public class ApiConfigurationStartupService : IStartupService
    {
        private readonly IGlobalAppSettingsSnapshot _appSettingsSnapshot;

        public ApiConfigurationStartupService(IGlobalAppSettingsSnapshot appSettingsSnapshot)
        {
            _appSettingsSnapshot = appSettingsSnapshot;
        }

        public Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken)
        {
            // Each setting is read as a nullable int. When the read gives null, the ?? operator
            // keeps the value ApiHelper already holds, so an absent setting leaves its bound
            // unchanged.
            ApiHelper.MinSupportedApiVersion =
                _appSettingsSnapshot.Get<int?>("api.minSupportedVersion")
                ??
                ApiHelper.MinSupportedApiVersion;
            ApiHelper.MaxSupportedApiVersion =
                _appSettingsSnapshot.Get<int?>("api.maxSupportedVersion")
                ??
                ApiHelper.MaxSupportedApiVersion;

            return Task.FromResult(StartupServiceStartResult.Ready);
        }

        public Task StopAsync(CancellationToken cancellationToken)
        {
            return Task.CompletedTask;
        }
    }
}
