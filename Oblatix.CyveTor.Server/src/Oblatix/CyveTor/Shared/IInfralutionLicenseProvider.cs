namespace Oblatix.CyveTor.Shared
{
    /// <summary>
    /// Checks a licence name and key with the licensing library.
    /// </summary>
    public interface IInfralutionLicenseProvider
    {
        InfralutionLicenseValue Check(string licenseName, string licenseKey);
    }
}
