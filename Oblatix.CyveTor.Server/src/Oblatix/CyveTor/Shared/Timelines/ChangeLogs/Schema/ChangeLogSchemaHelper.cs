using System;
using System.Linq;

namespace Oblatix.CyveTor.Shared.Timelines.ChangeLogs.Schema
{
    public static class ChangeLogSchemaHelper
    {
        /// <summary>
        /// A supported schema by name with no version or its major version, or a schema of any other
        /// name made of a supported generic group or group list schema; null when unsupported.
        /// </summary>
        public static ChangeLogSchema Get(string name, Version version, string baseName, Version baseVersion)
        {
            var schema = Find(name, version);
            if (schema != null)
                return schema;

            var baseSchema = Find(baseName, baseVersion);
            return name != null && (baseSchema == ChangeLogSchemas.GenericGroup || baseSchema == ChangeLogSchemas.GenericGroupList)
                ? new ChangeLogSchema(new ChangeLogSchemaType(name, version ?? baseSchema.Type.Version, baseSchema.Type))
                : null;
        }

        private static ChangeLogSchema Find(string name, Version version) =>
            ChangeLogSchemas.All.FirstOrDefault(a => a.Type.Name == name && (version == null || version.Major == a.Type.Version.Major));
    }
}
