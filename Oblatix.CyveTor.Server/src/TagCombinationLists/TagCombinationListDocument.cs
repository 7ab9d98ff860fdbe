/*
 * Holds one tag combination list in two forms: the parsed, deduplicated combinations and a text
 * form rebuilt from the same input, plus a last-update time. Create builds both forms from a
 * dictionary keyed by tag arrays. SetTagCombinations later replaces all three values together, and
 * SetUpdatedUtcTime replaces only the time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Oblatix.CyveTor.Shared.Tags.TagsParser;

namespace Oblatix.CyveTor.Server.TagCombinationLists
{
    public class TagCombinationListDocument
    {
        public string[] TagCombinations { get; private set; }
        public string[] UnparsedTagCombinations { get; private set; }
        public DateTime UpdatedUtcTime { get; private set; }

        public static TagCombinationListDocument Create(Dictionary<string[], string[]> tagCombinations)
        {
            return new TagCombinationListDocument
            {
                UnparsedTagCombinations = GetUnparsedTagCombinations(tagCombinations),
                TagCombinations = Oblatix.CyveTor.Shared.Tags.TagsParser.TagCombinations.GetDistinctAndSingleCaseTagCombinations(tagCombinations)
            };
        }

        /// <summary>
        /// Builds the text form. It starts with every distinct, non-blank value from entries whose
        /// key array is empty. Then, for each entry with a non-empty key, it adds a blank separator
        /// line, but only once the list already has something in it, followed by the distinct key
        /// tags and values. For example, {[] → ["# a"], ["x","y"] → ["z"]} gives "# a", "", "x",
        /// "y", "z".
        /// </summary>
        private static string[] GetUnparsedTagCombinations(Dictionary<string[], string[]> tagCombinations)
        {
            var lines = new List<string>();
            var commentLines = tagCombinations.Where(s => s.Key.Length == 0).SelectMany(t => t.Value).Where(u => u != null && u.Trim() != "").Distinct().ToArray();
            lines.AddRange(commentLines);

            foreach (var tagCombination in tagCombinations.Where(x => x.Key.Length > 0))
            {
                if (lines.Count > 0)
                {
                    lines.Add("");
                }

                var tagCombinationLines = tagCombination.Key.Concat(tagCombination.Value).Distinct().ToArray();
                lines.AddRange(tagCombinationLines);
            }

            return lines.ToArray();
        }

        public void SetUpdatedUtcTime(DateTime updatedUtcTime)
        {
            UpdatedUtcTime = updatedUtcTime;
        }

        public void SetTagCombinations(string[] tagCombinations, string[] unparsedTagCombinations, DateTime updatedUtcTime)
        {
            TagCombinations = tagCombinations;
            UnparsedTagCombinations = unparsedTagCombinations;
            UpdatedUtcTime = updatedUtcTime;
        }
    }
}
