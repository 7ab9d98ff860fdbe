using Infralution.Licensing;
using Oblatix.CyveTor.Shared;

namespace Oblatix.CyveTor.Server.Settings
{
    /// <summary>
    /// Licence checks through the licensing library: only a valid key is paid.
    /// </summary>
    public class InfralutionLicenseProvider : IInfralutionLicenseProvider
    {
        private readonly LicenseValidator _validator = new LicenseValidator();

        public InfralutionLicenseValue Check(string licenseName, string licenseKey)
        {
            var validation = _validator.Validate(licenseName, licenseKey);
            return new InfralutionLicenseValue(validation.IsValid, validation.IsValid ? validation.FreeUpgradeExpirationDate : null);
        }
    }
}
