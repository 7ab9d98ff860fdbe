using System;

namespace Oblatix.CyveTor.Server
{
    /// <summary>
    /// Dates as the web site's scripts send and read them: milliseconds since 1970-01-01 UTC.
    /// Times without a kind count as UTC.
    /// </summary>
    public static class JsonHelper
    {
        public static long ToJsonDateTime(DateTime value) =>
            (value.Kind == DateTimeKind.Local ? value.ToUniversalTime() : value).Ticks / TimeSpan.TicksPerMillisecond - DateTime.UnixEpoch.Ticks / TimeSpan.TicksPerMillisecond;

        public static DateTimeOffset? FromJsonDateTime(long? milliseconds) =>
            milliseconds == null ? null : DateTimeOffset.FromUnixTimeMilliseconds(milliseconds.Value);
    }
}
