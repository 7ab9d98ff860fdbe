namespace Oblatix.CyveTor.Shared.Reporting
{
    /// <summary>
    /// A "group" entity: a tag, application, document or computer usage state. Labels (keys
    /// starting with ':') give no colour.
    /// </summary>
    public class ReportGroup
    {
        public int GroupId { get; }

        public string SourceId { get; }

        public string Key { get; }

        public string Name { get; }

        public string Color { get; }

        public bool SkipColor => Key?.StartsWith(":") == true;

        public ReportGroup(ReportEntity entity)
        {
            GroupId = entity.EntityId;
            SourceId = entity.Get<string>("sourceId");
            Key = entity.Get<string>("key");
            Name = entity.Get<string>("name") ?? Key;
            Color = entity.Get<string>("color");
        }
    }
}
