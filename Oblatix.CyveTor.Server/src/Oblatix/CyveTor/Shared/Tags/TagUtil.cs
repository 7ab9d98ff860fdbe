using System;
using System.Collections.Generic;
using System.Linq;

namespace Oblatix.CyveTor.Shared.Tags
{
    /// <summary>
    /// A tag combination is its tags joined by ", ", for example "Project A, Design, :billable".
    /// </summary>
    public static class TagUtil
    {
        public const string Separator = ", ";

        public static string[] GetAllSingleTagsInSingleCasingFromTagCombination(string tagCombination) =>
            (tagCombination ?? "").Split(',').Select(a => a.Trim()).Where(a => a.Length > 0).Distinct(StringComparer.OrdinalIgnoreCase).ToArray();

        public static string GetDisplayKey(IEnumerable<string> tags) => string.Join(Separator, tags);

        public static string[] GetDisplayNameWithoutLabels(string[] tags) => tags.Where(a => !a.StartsWith(":")).ToArray();

        /// <summary>
        /// The combination's own colour, else the first colour of its groups that give one.
        /// </summary>
        public static string GetColor<T>(string color, T[] groups, Func<T, string> getColor, Func<T, bool> skipColor) =>
            color ?? groups.Where(a => !skipColor(a)).Select(getColor).FirstOrDefault(a => a != null);

        /// <summary>
        /// '@' starts a user or team line, '#' a comment and '[' a stored user list, so no tag holds
        /// them; ':' may only open a label.
        /// </summary>
        public static bool IsValidTagName(string tag) =>
            tag.Length > 0 && tag.IndexOfAny(new[] { '@', '#', '[', ']' }) < 0 && tag.LastIndexOf(':') <= 0;
    }
}
