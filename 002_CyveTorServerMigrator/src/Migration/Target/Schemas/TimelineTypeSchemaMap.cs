using System;
using System.Collections.Generic;

namespace CyveTor.Server.Migrator.Migration.Target.Schemas
{
    public static class TimelineTypeSchemaMap
    {
        private static readonly Version Version1 = new Version(1, 0);

        private static readonly Dictionary<string, string> TypeNames = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["Tags"] = TimelineTypeNames.Tags,
            ["ComputerUsage"] = TimelineTypeNames.ComputerUsage,
            ["Applications"] = TimelineTypeNames.Applications,
            ["Documents"] = TimelineTypeNames.Documents,
            ["Group"] = TimelineTypeNames.GenericGroup,
            ["GroupList"] = TimelineTypeNames.GenericGroupList
        };

        /// <summary>
        /// A known legacy type maps to its target type; any other type keeps its name and takes
        /// the generic type it is made of as base schema.
        /// </summary>
        public static TimelineSchema GetSchema(string typeName, string genericTypeName)
        {
            if (typeName != null && TypeNames.TryGetValue(typeName, out var name))
                return new TimelineSchema(name, Version1);

            if (typeName != null && genericTypeName != null && TypeNames.TryGetValue(genericTypeName, out var genericName))
                return new TimelineSchema(typeName, Version1, new TimelineSchema(genericName, Version1));

            throw new InvalidOperationException($"Unsupported timeline type: {typeName} ({genericTypeName})");
        }
    }
}
