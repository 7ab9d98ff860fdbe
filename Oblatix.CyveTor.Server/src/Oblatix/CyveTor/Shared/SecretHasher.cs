namespace Oblatix.CyveTor.Shared
{
    /// <summary>
    /// Secrets that are only compared (token, cookie secret) are stored as their SHA-256, the
    /// form that the token and cookie checks compute.
    /// </summary>
    public static class SecretHasher
    {
        public static string Hash(string secret) => secret.ToSha256();
    }
}
