/*
 * Request body Post uses to set a license, switch to trial, or clear it.
 */
namespace Oblatix.CyveTor.Server.Controllers.WebSite.Settings;

public class LicensePostViewModel
{
    public string LicenseType { get; set; }

    public string LicenseName { get; set; }

    public string LicenseKey { get; set; }
}
