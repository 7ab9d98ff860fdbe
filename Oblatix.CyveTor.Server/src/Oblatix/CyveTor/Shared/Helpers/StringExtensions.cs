/*
 * Compares strings ordinally, ignoring case; two nulls count as equal, while null and any text do
 * not.
 */
using System;

namespace Oblatix.CyveTor.Shared.Helpers
{
    public static class StringExtensions
    {
        public static bool EqualsIgnoringCase(this string value, string other) =>
            string.Equals(value, other, StringComparison.OrdinalIgnoreCase);
    }
}
