global using TagsParser = Oblatix.CyveTor.Shared.Tags.TagsParser;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Oblatix.CyveTor.Shared.Tags.TagsParser
{
    /// <summary>
    /// Reads the typed tag list: blocks of lines separated by blank lines; a block that starts with
    /// "@name" lines (users or teams) belongs to them, any other block to everyone; each other line
    /// is a tag combination, "Project A, Design", or a "#" comment. The global alias above lets
    /// callers that import Oblatix.CyveTor.Shared.Tags write TagsParser.LineParser.
    /// </summary>
    public static class LineParser
    {
        public static Dictionary<string[], string[]> ParseTagCombinationLists(string text)
        {
            var result = new Dictionary<string[], string[]>();
            var block = new List<string>();
            foreach (var line in (text ?? "").Split('\n').Select(a => a.Trim()).Append(""))
            {
                if (line.Length > 0)
                {
                    block.Add(line);
                    continue;
                }
                if (block.Count == 0)
                    continue;

                var names = block.TakeWhile(a => a.StartsWith('@')).ToArray();
                var lines = block.Skip(names.Length).ToArray();
                foreach (var tagCombination in lines.Where(a => !TagCombinations.IsComment(a)))
                    TagCombinations.Normalize(tagCombination);
                // An empty ToArray() is one shared array, so each block without names gets its own key.
                result.Add(names.Length > 0 ? names : new string[0], lines);
                block.Clear();
            }
            return result;
        }
    }
}
