// Stand-in for the licensing library's key check: no key is valid, so nothing passes.
namespace Infralution.Licensing
{
    public class LicenseValidator
    {
        public LicenseValidation Validate(string licenseName, string licenseKey) => new LicenseValidation(false, null);
    }
}
