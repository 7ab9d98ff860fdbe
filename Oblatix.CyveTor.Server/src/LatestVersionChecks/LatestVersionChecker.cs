using System;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Shared.ApiClients;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Logging;

namespace Oblatix.CyveTor.Server.LatestVersionChecks
{
    /// <summary>
    /// The latest released version, as the update service at "versionCheck.url" tells it. Reading
    /// LatestVersion starts a new check in the background when the last answer is older than a
    /// day, or when the last check failed; it returns the last known version (null before the
    /// first answer).
    /// </summary>
    public class LatestVersionChecker
    {
        private static readonly TimeSpan CheckInterval = TimeSpan.FromDays(1);
        private readonly GlobalAppSettings _globalAppSettings;
        private readonly UpdateServiceClient _client = new UpdateServiceClient();
        private Version _latestVersion;
        private DateTime _checkedUtcTime = DateTime.MinValue;
        private int _checking;

        public LatestVersionChecker(GlobalAppSettings globalAppSettings)
        {
            _globalAppSettings = globalAppSettings;
        }

        public Version LatestVersion
        {
            get
            {
                if (DateTime.UtcNow - _checkedUtcTime > CheckInterval && Interlocked.Exchange(ref _checking, 1) == 0)
                    Task.Run(CheckAsync);
                return _latestVersion;
            }
        }

        private async Task CheckAsync()
        {
            try
            {
                var url = _globalAppSettings.GetSnapshotForGlobalScope().GetVersionCheckUrl();
                if (url == null)
                    return;
                _latestVersion = await _client.GetLatestVersionAsync(url, CancellationToken.None).ConfigureAwait(false);
                _checkedUtcTime = DateTime.UtcNow;
            }
            catch (Exception e)
            {
                ApplicationLog.WriteError(e);
            }
            finally
            {
                Interlocked.Exchange(ref _checking, 0);
            }
        }
    }
}
