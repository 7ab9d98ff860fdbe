/*
 * Reads a folder's id and its source id, key, name and colour from a report entity, and any value
 * missing from the entity comes out null. Unlike ReportGroup, a missing name stays null rather
 * than taking the key.
 */
namespace Oblatix.CyveTor.Shared.Reporting
{
    /// <summary>
    /// A "folder" entity.
    /// </summary>
    public class ReportFolder
    {
        public int FolderId { get; }

        public string SourceId { get; }

        public string Key { get; }

        public string Name { get; }

        public string Color { get; }

        public ReportFolder(ReportEntity entity)
        {
            FolderId = entity.EntityId;
            SourceId = entity.Get<string>("sourceId");
            Key = entity.Get<string>("key");
            Name = entity.Get<string>("name");
            Color = entity.Get<string>("color");
        }
    }
}
