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

        /// <summary>
        /// SHA-1 of the UTF-8 text: 160 bits give exactly 32 Base32 characters, without padding.
        /// </summary>
        public static string GetHashAsBase32String(string value)
        {
            var hash = SHA1.HashData(Encoding.UTF8.GetBytes(value));
            var result = new StringBuilder(hash.Length * 8 / 5);
            for (var bit = 0; bit < hash.Length * 8; bit += 5)
            {
                var index = bit / 8;
                var twoBytes = (hash[index] << 8) | (index + 1 < hash.Length ? hash[index + 1] : 0);
                result.Append(Base32CharConverter.ToChar((byte)((twoBytes >> (11 - bit % 8)) & 31)));
            }
            return result.ToString();
        }
    }
}
