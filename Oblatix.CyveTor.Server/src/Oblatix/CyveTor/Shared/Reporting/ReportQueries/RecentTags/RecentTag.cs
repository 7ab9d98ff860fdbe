/*
 * One recent tag combination: its group keys, its combined key, and the notes and change sequence
 * of its latest activity.
 */
namespace Oblatix.CyveTor.Shared.Reporting.ReportQueries.RecentTags
{
    public class RecentTag
    {
        public string[] Tags { get; }

        public string TagCombination { get; }

        public string Notes { get; }

        public int ChangeSequence { get; }

        public RecentTag(string[] tags, string tagCombination, string notes, int changeSequence)
        {
            Tags = tags;
            TagCombination = tagCombination;
            Notes = notes;
            ChangeSequence = changeSequence;
        }
    }
}
