/*
 * Wire form of one entity's type, id and values.
 */
using CyveTor.Server.Migrator.Migration.Target;

namespace Oblatix.CyveTor.Server.Resources.V3
{
    /// <summary>
    /// An entity's current values.
    /// </summary>
    public class V3EntityResource
    {
        public string EntityType { get; set; }

        public int EntityId { get; set; }

        public EntityValues Values { get; set; }
    }
}
