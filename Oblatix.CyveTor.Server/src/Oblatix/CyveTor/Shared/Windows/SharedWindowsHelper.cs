using System;

namespace Oblatix.CyveTor.Shared.Windows
{
    public static class SharedWindowsHelper
    {
        /// <summary>
        /// The NetBIOS name of the domain the machine signs in to (the machine name when it is in
        /// no domain).
        /// </summary>
        public static string GetMachineNetBiosDomain() => Environment.UserDomainName;
    }
}
