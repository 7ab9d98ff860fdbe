using CyveTor.Server.Migrator.Migration.Target.Dto;

namespace Oblatix.CyveTor.Shared.Timelines.ChangeLogs
{
    /// <summary>
    /// The stored ChangeLog document, shaped as the migration part writes it: the range of
    /// committed change ids and the last sequence.
    /// </summary>
    public class ChangeLogDto : TargetChangeLogDto
    {
        public string ChangeLogKey { get; set; }

        public string Timestamp { get; set; }
    }
}
