using System;
using System.Security.Cryptography;
using System.Text;

namespace Oblatix.CyveTor.Shared
{
    public static class Crypto
    {
        /// <summary>
        /// The SHA-256 of the text's UTF-8 bytes as lower-case hex.
        /// </summary>
        public static string Sha256Hash(string value) => Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(value)));

        public static string ToSha256(this string value) => Sha256Hash(value);
    }
}
