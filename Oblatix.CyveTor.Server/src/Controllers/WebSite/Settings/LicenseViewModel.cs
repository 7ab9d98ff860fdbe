/*
 * Response shape Get returns; the expiration date is set only after a successful license check.
 */
using System;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Settings;

public class LicenseViewModel
{
    public string LicenseType { get; set; }

    public string LicenseName { get; set; }

    public string LicenseKey { get; set; }

    public DateTime? FreeUpgradeExpirationDate { get; set; }
}
