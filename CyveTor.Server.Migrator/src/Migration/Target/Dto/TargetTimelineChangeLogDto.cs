/*
 * Points to a change log by its key alone.
 */
namespace CyveTor.Server.Migrator.Migration.Target.Dto
{
    public class TargetTimelineChangeLogDto
    {
        public string ChangeLogKey { get; set; }
    }
}
