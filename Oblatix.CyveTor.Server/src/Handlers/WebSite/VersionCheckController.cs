/*
 * Tells a signed-in web UI user which application version is running, which version to advertise
 * as latest, and whether they hold the settings-editing right. Get reads the version held by
 * LatestVersionChecker and the caller's operations from IAuthorizer on each request.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Server.LatestVersionChecks;
using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Shared.SystemInformation;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
#nullable enable
namespace Oblatix.CyveTor.Server.Handlers.WebSite
{
    [Route("ui-api/versionCheck")]
    public class VersionCheckController : Controller
    {
        private readonly LatestVersionChecker _latestVersionChecker;
        private readonly IAuthorizer _authorizer;

        public VersionCheckController(LatestVersionChecker latestVersionChecker, IAuthorizer authorizer)
        {
            _latestVersionChecker = latestVersionChecker;
            _authorizer = authorizer;
        }

        [Authorize]
        [HttpGet]
        [Route("")]
        public async Task<object> Get(CancellationToken cancellationToken)
        {
            return new VersionInfo
            {
                CurrentVersion = SystemInfo.Current.ApplicationVersionString,
                LatestVersion = _latestVersionChecker.LatestVersion == null
                    ? null
                    : (_latestVersionChecker.LatestVersion > SystemInfo.Current.ApplicationVersion
                        ? _latestVersionChecker.LatestVersion.ToString()
                        : SystemInfo.Current.ApplicationVersionString),
                IsAdmin = (await _authorizer.GetAuthorizedOperationsAsync(cancellationToken))
                    .Any(a => a == Operation.EditSettings),
            };
        }
    }

    public class VersionInfo
    {
        public string? CurrentVersion { get; set; }
        public string? LatestVersion { get; set; }
        public bool IsAdmin { get; set; }
    }
}
