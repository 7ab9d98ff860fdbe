/*
 * Date helpers; GetMonthFirstDate keeps the year and month, drops the time and returns
 * DateTimeKind.Unspecified.
 */
using System;

namespace Oblatix.CyveTor.Shared.Helpers
{
    public static class SharedDateTimeHelper
    {
        public static DateTime GetMonthFirstDate(DateTime value) => new DateTime(value.Year, value.Month, 1);

        public static Date ToDate(DateTime value) => new Date(value);
    }
}
