using CyveTor.Server.Migrator.Migration.Target;
using Newtonsoft.Json.Linq;

namespace Oblatix.CyveTor.Shared.Reporting
{
    /// <summary>
    /// An entity of a timeline as its changes left it, with the sequence of its last change.
    /// </summary>
    public class ReportEntity
    {
        public int EntityId { get; }

        public EntityValues Values { get; }

        public long ChangeSequence { get; }

        public ReportEntity(int entityId, EntityValues values, long changeSequence)
        {
            EntityId = entityId;
            Values = values;
            ChangeSequence = changeSequence;
        }

        public T Get<T>(string name) => Values.TryGetValue(name, out var value) && value != null ? JToken.FromObject(value).ToObject<T>() : default;
    }
}
