/*
 * Unit tests for the tag text parser and for TagCombinations, run on one shared text. Parsing
 * groups lines under an empty key for everyone or under a key of "@" header lines. Flattening then
 * merges duplicates and prefixes sectioned lines with their names. Filtering gives a user the
 * lines for everyone plus those naming the user or one of the user's teams. Invalid tag names are
 * refused with a message that quotes the tag and its line.
 */
using System.Collections.Generic;
using System.Linq;
using Oblatix.CyveTor.Shared.Tags;
using Oblatix.CyveTor.Shared.Tags.TagsParser;
using Xunit;

namespace Oblatix.CyveTor.Server.Tests.Tags
{
    public class TagsParserTests
    {
        private const string Text = "# for everyone\nProject A,  Design\nproject a, design\n\n@alice\n@Developers\nProject C, :billable\n";

        [Fact]
        public void Everyone_and_user_or_team_lines_are_grouped_and_stored_flat()
        {
            // The parser also accepts CRLF line endings.
            var lists = LineParser.ParseTagCombinationLists(Text.Replace("\n", "\r\n"));

            // The group for everyone has an empty key and keeps its lines exactly as written,
            // including the comment and the double space.
            Assert.Equal(new[] { "# for everyone", "Project A,  Design", "project a, design" }, lists.Single(a => a.Key.Length == 0).Value);
            Assert.Equal(new[] { "@alice", "@Developers" }, lists.Single(a => a.Key.Length > 0).Key);
            // When flattened, the comment is dropped, the two case variants collapse into "Project
            // A, Design" with single spacing, and the sectioned line is prefixed with "[alice,
            // Developers] ".
            Assert.Equal(new[] { "Project A, Design", "[alice, Developers] Project C, :billable" }, TagCombinations.GetDistinctAndSingleCaseTagCombinations(lists));
        }

        [Fact]
        public void A_user_gets_everyones_combinations_and_those_naming_them_or_their_team()
        {
            var stored = TagCombinations.GetDistinctAndSingleCaseTagCombinations(LineParser.ParseTagCombinationLists(Text));

            // "ALICE" matches the "alice" header regardless of case, and the returned line has no
            // bracket prefix.
            Assert.Equal(new[] { "Project A, Design", "Project C, :billable" }, TagCombinations.GetForTeamOrUser(stored, "ALICE", new HashSet<string>()));
            Assert.Equal(new[] { "Project A, Design", "Project C, :billable" }, TagCombinations.GetForTeamOrUser(stored, "bob", new HashSet<string> { "Developers" }));
            // A user who is not named and belongs to no named team gets only the lines for
            // everyone.
            Assert.Equal(new[] { "Project A, Design" }, TagCombinations.GetForTeamOrUser(stored, "bob", new HashSet<string> { "Sales" }));
        }

        [Theory]
        [InlineData("Project A, @alice", "@alice")]
        [InlineData("Design, bill:able", "bill:able")]
        public void An_invalid_tag_name_is_refused(string line, string tag)
        {
            // A valid first line comes before the tested line, so the message must name the
            // failing line rather than the first one.
            var e = Assert.Throws<InvalidTagNameException>(() => LineParser.ParseTagCombinationLists("Project B\n" + line));

            Assert.Equal($"Invalid tag name '{tag}' in line '{line}'.", e.Message);
        }
    }
}
