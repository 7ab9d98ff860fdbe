/*
 * Each hash draws a new 16-byte random salt and derives 32 bytes over 100,000 iterations, so equal
 * passwords give different strings. The iteration count is written as a plain decimal number.
 */
using System;
using System.Security.Cryptography;

namespace Oblatix.CyveTor.Shared
{
    /// <summary>
    /// Passwords as salted PBKDF2 (SHA-256) hashes: "iterations.salt.hash", Base64.
    /// </summary>
    public class PasswordHasher
    {
        private const int Iterations = 100000;

        public string HashPassword(string password)
        {
            var salt = RandomNumberGenerator.GetBytes(16);
            var hash = Rfc2898DeriveBytes.Pbkdf2(password, salt, Iterations, HashAlgorithmName.SHA256, 32);
            return $"{Iterations}.{Convert.ToBase64String(salt)}.{Convert.ToBase64String(hash)}";
        }
    }
}
