/*
 * Extension methods that write a DateTime in round-trip text form and convert it to a Date.
 */
using System;
using System.Globalization;

namespace Oblatix.CyveTor.Shared.Helpers
{
    public static class DateTimeExtensions
    {
        /// <summary>
        /// Round-trip ISO 8601 form, e.g. "2024-01-31T08:00:00.0000000Z".
        /// </summary>
        public static string FormatIso8601(this DateTime value) => value.ToString("o", CultureInfo.InvariantCulture);

        public static Date ToDate(this DateTime value) => new Date(value);
    }
}
