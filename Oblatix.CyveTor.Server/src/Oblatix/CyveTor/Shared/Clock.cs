/*
 * Returns the current local time with its offset from UTC.
 */
using System;

namespace Oblatix.CyveTor.Shared
{
    public static class Clock
    {
        public static DateTimeOffset Now() => DateTimeOffset.Now;
    }
}
