/*
 * Carries the outcome of a license check as an optional error message plus an optional
 * free-upgrade expiration date, both read-only after construction.
 */
using System;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Settings
{
    public class LicenseCheckResult
    {
        /// <summary>
        /// Shared instance with neither value set.
        /// </summary>
        public static LicenseCheckResult Null = new LicenseCheckResult(null, null);

        public static LicenseCheckResult InvalidLicenseKey = 
            new LicenseCheckResult("Invalid license key", null);

        public string ErrorMessage { get; }
        public DateTime? FreeUpgradeExpirationDate { get; }

        public LicenseCheckResult(
            string errorMessage, DateTime? freeUpgradeExpirationDate)
        {
            ErrorMessage = errorMessage;
            FreeUpgradeExpirationDate = freeUpgradeExpirationDate;
        }
    }
}
