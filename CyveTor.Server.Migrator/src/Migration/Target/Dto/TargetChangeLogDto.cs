/*
 * Target change log state: the committed range of ids, a sequence number, an entity id and a
 * content size.
 */
namespace CyveTor.Server.Migrator.Migration.Target.Dto
{
    public class TargetChangeLogDto
    {
        public RandomSequenceRangeDto CommitedRange { get; set; }

        public long Sequence { get; set; }

        public int EntityId { get; set; }

        public int ContentSize { get; set; }
    }
}
