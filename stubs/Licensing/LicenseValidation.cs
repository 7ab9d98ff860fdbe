// Stand-in for the licensing library's check result.
using System;

namespace Infralution.Licensing
{
    public class LicenseValidation
    {
        public bool IsValid { get; }

        public DateTime? FreeUpgradeExpirationDate { get; }

        public LicenseValidation(bool isValid, DateTime? freeUpgradeExpirationDate)
        {
            IsValid = isValid;
            FreeUpgradeExpirationDate = freeUpgradeExpirationDate;
        }
    }
}
