/*
 * Serves the settings UI's license endpoints, each gated on the EditSettings operation. Post
 * stores the license in the global client settings under the "licensing" key as one string:
 * "trial", a trimmed name and key joined by a newline, or empty. Get reads that string back,
 * splits it into name and key, and reuses Check so the view carries an upgrade expiration date
 * when the provider reports a paid license.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Settings;

[Route("ui-api/license")]
public class LicenseController : Controller
{
    private readonly IAuthorizer _authorizer;
    private readonly IInfralutionLicenseProvider _infralutionLicenseProvider;
    private readonly GlobalAppSettings _globalAppSettings;

    public LicenseController(
        IServiceProvider serviceProvider,
        GlobalAppSettings globalAppSettings,
        IAuthorizer authorizer)
    {
        _infralutionLicenseProvider = serviceProvider.GetService<IInfralutionLicenseProvider>();
        _globalAppSettings = globalAppSettings;
        _authorizer = authorizer;
    }

    [Authorize]
    [HttpGet]
    public async Task<LicenseViewModel> Get(CancellationToken cancellationToken)
    {
        // Callers without the permission get a null body rather than an error.
        if (!await _authorizer.IsAuthorizedAsync(Operation.EditSettings, cancellationToken))
        {
            return null;
        }

        // The licensing section may be null when nothing was stored, hence the null-conditional
        // checks below.
        LicensingSettings licensingSettings = _globalAppSettings
            .GetSnapshot()
            .GetClientSettings()
            .DeserializeSettings()
            .Licensing;

        if (licensingSettings?.License == "trial")
        {
            return new LicenseViewModel
            {
                LicenseType = "trial"
            };
        }

        // Catches the empty string Post writes when the license is cleared or incomplete.
        if (string.IsNullOrWhiteSpace(licensingSettings?.License))
        {
            return null;
        }

        // A stored value like "Acme\nK1" yields name "Acme" and key "K1"; this relies on Post
        // having joined the two with a newline.
        var licenseViewModel = new LicenseViewModel
        {
            LicenseType = "license",
            LicenseName = licensingSettings.License.Split('\n')[0],
            LicenseKey = licensingSettings.License.Split('\n')[1]
        };

        // Calls the action as a plain method, so the authorization check runs again; the date is
        // copied only when Check returned no error message.
        LicenseCheckResult checkResult = await Check(licensingSettings.License.Split('\n')[0], licensingSettings.License.Split('\n')[1], cancellationToken);
        if (string.IsNullOrEmpty(checkResult.ErrorMessage))
        {
            licenseViewModel.FreeUpgradeExpirationDate = checkResult.FreeUpgradeExpirationDate;
        }

        return licenseViewModel;
    }

    [Authorize]
    [HttpGet]
    [Route("check")]
    public async Task<LicenseCheckResult> Check(string licenseName, string licenseKey, CancellationToken cancellationToken)
    {
        if (!await _authorizer.IsAuthorizedAsync(Operation.EditSettings, cancellationToken))
        {
            return LicenseCheckResult.Null;
        }

        // Both parts are trimmed before validation, matching the trimming Post applies when
        // storing.
        InfralutionLicenseValue licenseValue = _infralutionLicenseProvider.Check(licenseName?.Trim(), licenseKey?.Trim());
        // Only a paid license counts as valid; any other value from the provider reports an
        // invalid key.
        return licenseValue.IsPaid
            ? new LicenseCheckResult(null, licenseValue.FreeUpgradeExpirationDate)
            : LicenseCheckResult.InvalidLicenseKey;
    }

    [Authorize]
    [HttpPost]
    public async Task Post([FromBody] LicensePostViewModel licenseViewModel)
    {
        try
        {
            await _authorizer.AssertAuthorizationAsync(Operation.EditSettings);

            // Stays empty, which clears the stored license, when the type is unknown or the name
            // or key is blank.
            string license = "";
            if (licenseViewModel.LicenseType == "license" &&
                !string.IsNullOrEmpty(licenseViewModel.LicenseKey?.Trim()) && !string.IsNullOrEmpty(licenseViewModel.LicenseName?.Trim()))
            {
                // Name " Acme " and key " K1 " are stored as "Acme\nK1", the layout Get splits on.
                license = $"{licenseViewModel.LicenseName.Trim()}\n{licenseViewModel.LicenseKey.Trim()}";
            }
            else if (licenseViewModel.LicenseType == "trial")
            {
                license = "trial";
            }

            var licensingSettings = new LicensingSettings
            {
                License = license
            };

            using IGlobalAppSettingsUpdater settings = await _globalAppSettings.GetUpdaterForGlobalScopeAsync();
            ClientSettings clientSettings = settings.GetClientSettings();
            // Writes the new licensing section into the existing client settings content under the
            // "licensing" key.
            DynamicSettings newSettings = new DynamicSettings(clientSettings.Content).Update("licensing", licensingSettings);
            // Keeps the current Enabled flag while swapping in the reserialized content; nothing
            // is saved until CommitAsync.
            settings.SetClientSettings(new ClientSettings(newSettings.Serialize(), clientSettings.Enabled));
            await settings.CommitAsync();
        }
        catch (Exception e)
        {
        }
    }
}
