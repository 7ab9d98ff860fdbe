using CyveTor.Server.Migrator.Migration.Target.Dto;

namespace Oblatix.CyveTor.Shared.Timelines
{
    /// <summary>
    /// The stored Timeline document: the migration part's shape, with the last update and the
    /// properties; key, owner and timestamp are kept in the row.
    /// </summary>
    public class TimelineDto : TargetTimelineDto
    {
        public string TimelineKey { get; set; }

        public int OwnerId { get; set; }

        public string Timestamp { get; set; }

        public TimelineLastUpdate LastUpdate { get; set; }

        public TimelineProperty[] Properties { get; set; }
    }
}
