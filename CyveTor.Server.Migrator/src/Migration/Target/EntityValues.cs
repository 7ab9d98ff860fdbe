using System.Collections.Generic;

namespace CyveTor.Server.Migrator.Migration.Target
{
    /// <summary>
    /// An entity's values by camel-cased name, serialized as one JSON object.
    /// </summary>
    public class EntityValues : Dictionary<string, object>
    {
        public bool IsEmpty => Count == 0;
    }
}
