using System;

namespace Oblatix.CyveTor.Shared
{
    /// <summary>
    /// The result of a licence check: IsPaid only for a key that passed it.
    /// </summary>
    public class InfralutionLicenseValue
    {
        public bool IsPaid { get; }

        public DateTime? FreeUpgradeExpirationDate { get; }

        public InfralutionLicenseValue(bool isPaid, DateTime? freeUpgradeExpirationDate)
        {
            IsPaid = isPaid;
            FreeUpgradeExpirationDate = freeUpgradeExpirationDate;
        }
    }
}
