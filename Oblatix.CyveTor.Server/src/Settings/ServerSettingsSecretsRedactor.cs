/*
 * Replaces secret fields in several settings shapes with protected or readable forms, changing
 * each object in place. Every ProtectSecrets overload has an UnprotectSecrets counterpart that
 * touches the same fields, all through SecretProtector. Passwords can be masked on unprotect when
 * demoMode is set, while license keys are never masked, and the license values "trial" and
 * "standard" are left as plain text both ways.
 */
using System.Linq;
using Oblatix.CyveTor.Server.Controllers.WebSite.Settings;
using Oblatix.CyveTor.Server.Controllers.WebSite.Settings.Obsolete;
using Oblatix.CyveTor.Server.Controllers.WebSite.Settings.Setup;

namespace Oblatix.CyveTor.Server.Settings
{
    internal static class ServerSettingsSecretsRedactor
    {
        /// <summary>
        /// The settings object itself must be non-null; each secret is handled only when it and
        /// every object on its path exist.
        /// </summary>
        internal static void ProtectSecrets(ClientSettingsDto settings)
        {
            if (settings.Database?.ForcedPassword is not null)
            {
                settings.Database.ForcedPassword = Protect(settings.Database.ForcedPassword);
            }
            if (settings.Server?.Password is not null)
            {
                settings.Server.Password = Protect(settings.Server.Password);
            }
            if (settings.Connection?.Proxy?.Password is not null)
            {
                settings.Connection.Proxy.Password = Protect(settings.Connection.Proxy.Password);
            }
        }

        internal static void ProtectSecrets(DeploymentFileDto settings)
        {
            if (settings.Server?.Password is not null)
            {
                settings.Server.Password = Protect(settings.Server.Password);
            }
        }

        /// <summary>
        /// Unlike ProtectSecrets, a null settings object is accepted and left alone; demoMode is
        /// passed as the mask flag.
        /// </summary>
        internal static void UnprotectSecrets(ClientSettingsDto settings, bool demoMode)
        {
            if (settings?.Database?.ForcedPassword is not null)
            {
                settings.Database.ForcedPassword = Unprotect(settings.Database.ForcedPassword, demoMode);
            }
            if (settings?.Server?.Password is not null)
            {
                settings.Server.Password = Unprotect(settings.Server.Password, demoMode);
            }
            if (settings?.Connection?.Proxy?.Password is not null)
            {
                settings.Connection.Proxy.Password = Unprotect(settings.Connection.Proxy.Password, demoMode);
            }
        }

        internal static void UnprotectSecrets(DeploymentFileDto settings, bool demoMode)
        {
            if (settings?.Server?.Password is not null)
            {
                settings.Server.Password = Unprotect(settings.Server.Password, demoMode);
            }
        }

        /// <summary>
        /// Licensing must be non-null here, since it is dereferenced without a null check, while
        /// Database and Server may be missing.
        /// </summary>
        internal static void ProtectSecrets(JsonDeploymentFile settings)
        {
            if (IsSecretLicense(settings.Licensing.License))
            {
                settings.Licensing.License = Protect(settings.Licensing.License);
            }
            if (settings.Database?.Password is not null)
            {
                settings.Database.Password = Protect(settings.Database.Password);
            }
            if (settings.Server?.Password is not null)
            {
                settings.Server.Password = Protect(settings.Server.Password);
            }
        }

        internal static void UnprotectSecrets(JsonDeploymentFile settings, bool demoMode)
        {
            if (IsSecretLicense(settings.Licensing.License))
            {
                // Licenses are always unprotected in full, whatever demoMode says.
                settings.Licensing.License = Unprotect(settings.Licensing.License, mask: false);
            }
            if (settings.Database?.Password is not null)
            {
                settings.Database.Password = Unprotect(settings.Database.Password, demoMode);
            }
            if (settings.Server?.Password is not null)
            {
                settings.Server.Password = Unprotect(settings.Server.Password, demoMode);
            }
        }

        /// <summary>
        /// A null settings object fails IsSecretLicense and is skipped.
        /// </summary>
        internal static void UnprotectSecrets(LicensingSettings settings)
        {
            if (IsSecretLicense(settings?.License))
            {
                settings.License = Unprotect(settings.License, mask: false);
            }
        }

        internal static void ProtectSecrets(LicensingSettings settings)
        {
            if (IsSecretLicense(settings?.License))
            {
                settings.License = Protect(settings.License);
            }
        }

        private static string Protect(string value)
        {
            return SecretProtector.Protect(value);
        }

        /// <summary>
        /// With mask set, the value is still unprotected first and each character becomes an
        /// asterisk, so "abc" becomes "***": the length stays visible but the content does not.
        /// </summary>
        private static string Unprotect(string value, bool mask)
        {
            if (!mask)
            {
                return SecretProtector.Unprotect(value);
            }

            return string.Join("", SecretProtector.Unprotect(value).Select(_ => "*"));
        }

        private static bool IsSecretLicense(string license)
        {
            // The comparison is exact and case-sensitive, so "Trial" counts as a secret license
            // and is protected.
            return IsPresent(license) && license != "trial" && license != "standard";
        }

        private static bool IsPresent(string value)
        {
            return value is not null;
        }
    }
}
