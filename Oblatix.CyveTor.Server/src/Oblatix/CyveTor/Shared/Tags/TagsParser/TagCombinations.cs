using System;
using System.Collections.Generic;
using System.Linq;

namespace Oblatix.CyveTor.Shared.Tags.TagsParser
{
    /// <summary>
    /// The stored list is flat: a combination for everyone as it is, one for users or teams after
    /// their names in brackets, "[alice, Developers] Project C".
    /// </summary>
    public static class TagCombinations
    {
        internal static bool IsComment(string line) => line.StartsWith('#');

        /// <summary>
        /// Throws InvalidTagNameException naming the tag and its line.
        /// </summary>
        internal static string[] Normalize(string tagCombination)
        {
            var tags = TagUtil.GetAllSingleTagsInSingleCasingFromTagCombination(tagCombination);
            var invalid = tags.FirstOrDefault(a => !TagUtil.IsValidTagName(a));
            if (invalid != null)
                throw new InvalidTagNameException($"Invalid tag name '{invalid}' in line '{tagCombination}'.");
            return tags;
        }

        /// <summary>
        /// Comments and blank lines are dropped; a tag keeps the casing it first appears in, and
        /// combinations that differ only in case are kept once.
        /// </summary>
        public static string[] GetDistinctAndSingleCaseTagCombinations(Dictionary<string[], string[]> tagCombinations)
        {
            var casing = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            return tagCombinations
                .SelectMany(a => a.Value
                    .Where(c => !string.IsNullOrWhiteSpace(c) && !IsComment(c.Trim()))
                    .Select(c => GetPrefix(a.Key) + TagUtil.GetDisplayKey(Normalize(c).Select(t => casing.TryAdd(t, t) ? t : casing[t]))))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToArray();
        }

        private static string GetPrefix(string[] usersOrTeams) =>
            usersOrTeams.Length == 0 ? "" : "[" + string.Join(", ", usersOrTeams.Select(a => a.Trim().TrimStart('@').Trim())) + "] ";

        /// <summary>
        /// The combinations for everyone and those naming the user or one of the teams (team names
        /// compared the way the set compares them), without the names.
        /// </summary>
        public static string[] GetForTeamOrUser(string[] tagCombinations, string username, ISet<string> teamNames)
        {
            var result = new List<string>();
            foreach (var tagCombination in tagCombinations)
            {
                var end = tagCombination.StartsWith('[') ? tagCombination.IndexOf(']') : -1;
                if (end < 0)
                {
                    result.Add(tagCombination);
                    continue;
                }
                var names = tagCombination.Substring(1, end - 1).Split(',').Select(a => a.Trim());
                if (names.Any(a => string.Equals(a, username, StringComparison.OrdinalIgnoreCase) || teamNames.Contains(a)))
                    result.Add(tagCombination.Substring(end + 1).Trim());
            }
            return result.Distinct(StringComparer.OrdinalIgnoreCase).ToArray();
        }
    }
}
