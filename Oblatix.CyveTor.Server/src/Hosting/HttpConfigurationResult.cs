namespace Oblatix.CyveTor.Server.Hosting
{
    /// <summary>
    /// Win32 error codes that HTTP.sys gives for a URL reservation.
    /// </summary>
    public static class HttpConfigurationResult
    {
        public const int ERROR_ACCESS_DENIED = 5;
        public const int ERROR_ALREADY_EXISTS = 183;
    }
}
