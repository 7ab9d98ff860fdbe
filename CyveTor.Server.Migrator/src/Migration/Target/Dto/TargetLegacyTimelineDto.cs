/*
 * The target record of a legacy timeline, which holds only its publish key.
 */
namespace CyveTor.Server.Migrator.Migration.Target.Dto
{
    public class TargetLegacyTimelineDto
    {
        public string PublishKey { get; set; }
    }
}
