using System;
using System.Security.Cryptography;
using System.Text;

namespace Oblatix.CyveTor.Shared
{
    public static class HashHelper
    {
        /// <summary>
        /// SHA-1 of the UTF-8 text, as Base64.
        /// </summary>
        public static string GetHashAsBase64String(string value) => Convert.ToBase64String(SHA1.HashData(Encoding.UTF8.GetBytes(value)));
    }
}
