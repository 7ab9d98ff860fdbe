using System;

namespace Oblatix.CyveTor.Shared.Helpers
{
    public static class StringLinesExtensions
    {
        /// <summary>
        /// The lines of the text, whether they end in "\r\n", "\n" or "\r".
        /// </summary>
        public static string[] SplitIntoLines(this string value, StringSplitOptions options = StringSplitOptions.None) =>
            value.Split(new[] { "\r\n", "\n", "\r" }, options);
    }
}
