namespace CyveTor.Server.Migrator.Migration.Source.Dto
{
    /// <summary>
    /// Legacy entity kinds stored as a byte; each value equals the matching SourceEntityTypes
    /// constant, so TimelineEntry takes Activity's value.
    /// </summary>
    public enum LegacyEntityType : byte
    {
        Timeline = SourceEntityTypes.Timeline,
        TimelineEntry = SourceEntityTypes.Activity,
        Group = SourceEntityTypes.Group,
        GroupList = SourceEntityTypes.GroupList,
        Folder = SourceEntityTypes.Folder
    }
}
