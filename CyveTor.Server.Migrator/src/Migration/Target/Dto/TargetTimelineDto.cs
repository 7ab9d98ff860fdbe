/*
 * A published timeline in the target format: its publish key, environment id, name and schema, its
 * public change log and undo change logs, the unused UTC times paired with string keys, and the
 * update protocol name.
 */
using System;
using System.Collections.Generic;

namespace CyveTor.Server.Migrator.Migration.Target.Dto
{
    public class TargetTimelineDto
    {
        public string PublishKey { get; set; }

        public string EnvironmentId { get; set; }

        public string Name { get; set; }

        public TargetTimelineSchemaDto Schema { get; set; }

        public TargetTimelineChangeLogDto PublicChangeLog { get; set; }

        public TargetTimelineChangeLogDto[] UndoChangeLogs { get; set; }

        public KeyValuePair<string, DateTime>[] UndoChangeLogUnusedUtcTimes { get; set; }

        public string UpdateProtocol { get; set; }
    }
}
