using System;
using System.IO;
using Microsoft.AspNetCore.DataProtection;

namespace Oblatix.CyveTor.Server
{
    /// <summary>
    /// Secrets that must be read back (settings passwords, password reset secrets, access tokens), encrypted with
    /// data protection keys kept in the user's application data folder.
    /// </summary>
    public static class SecretProtector
    {
        private static readonly Lazy<IDataProtector> Protector = new Lazy<IDataProtector>(() =>
            DataProtectionProvider.Create(new DirectoryInfo(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "CyveTor", "Keys")))
                .CreateProtector("Oblatix.CyveTor.Server.SecretProtector"));

        public static string Protect(string value) => Protector.Value.Protect(value);

        public static string Unprotect(string value) => Protector.Value.Unprotect(value);
    }
}
