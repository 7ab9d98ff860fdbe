/*
 * The two bounds of a range, each held as text, as used by TargetChangeLogDto.CommitedRange.
 */
namespace CyveTor.Server.Migrator.Migration.Target.Dto
{
    public class RandomSequenceRangeDto
    {
        public string From { get; set; }

        public string To { get; set; }
    }
}
