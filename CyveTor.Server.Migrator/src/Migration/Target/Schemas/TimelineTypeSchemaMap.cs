using System;
using System.Collections.Generic;
using Oblatix.CyveTor.Shared.Timelines.ChangeLogs.Schema;

namespace CyveTor.Server.Migrator.Migration.Target.Schemas
{
    public static class TimelineTypeSchemaMap
    {
        private static readonly Dictionary<string, ChangeLogSchema> Schemas = new Dictionary<string, ChangeLogSchema>(StringComparer.OrdinalIgnoreCase)
        {
            ["Tags"] = ChangeLogSchemas.Tag,
            ["ComputerUsage"] = ChangeLogSchemas.ComputerUsage,
            ["Applications"] = ChangeLogSchemas.Applications,
            ["Documents"] = ChangeLogSchemas.Documents,
            ["Group"] = ChangeLogSchemas.GenericGroup,
            ["GroupList"] = ChangeLogSchemas.GenericGroupList
        };

        /// <summary>
        /// A known legacy type maps to its target type; any other type keeps its name and takes
        /// the generic type it is made of as base schema.
        /// </summary>
        public static ChangeLogSchemaType GetSchema(string typeName, string genericTypeName)
        {
            if (typeName != null && Schemas.TryGetValue(typeName, out var schema))
                return schema.Type;

            if (typeName != null && genericTypeName != null && Schemas.TryGetValue(genericTypeName, out var genericSchema))
                return new ChangeLogSchemaType(typeName, genericSchema.Type.Version, genericSchema.Type);

            throw new InvalidOperationException($"Unsupported timeline type: {typeName} ({genericTypeName})");
        }
    }
}
