/*
 * Converts a change-log schema type to a serializable name and version tree and back. Create
 * recurses through BaseType, so a chain of types becomes nested BaseSchema objects ending in null.
 * CreateSchema parses the version strings back into Version objects and asks ChangeLogSchemaHelper
 * for the matching schema.
 */
using System;
using Oblatix.CyveTor.Server.Timelines;
using Oblatix.CyveTor.Shared.Timelines.ChangeLogs.Schema;

namespace Oblatix.CyveTor.Server.Resources.V3
{
    public class V3TimelineSchemaResource
    {
        public static V3TimelineSchemaResource Create(ChangeLogSchemaType schemaType) =>
            schemaType == null
                ? null
                : new V3TimelineSchemaResource
                {
                    Name = schemaType.Name,
                    Version = schemaType.Version.ToString(),
                    BaseSchema = V3TimelineSchemaResource.Create(schemaType.BaseType)
                };

        /// <summary>
        /// Passes only one level of base schema, the base's name and version; a deeper BaseSchema
        /// is not read. A null Version becomes null, while a malformed string makes
        /// System.Version.Parse throw.
        /// </summary>
        public ChangeLogSchema CreateSchema() =>
            ChangeLogSchemaHelper.Get(Name, Version == null ? null : System.Version.Parse(Version),
                BaseSchema?.Name, BaseSchema?.Version == null ? null : System.Version.Parse(BaseSchema?.Version));

        public string Name { get; set; }

        public string Version { get; set; }

        public V3TimelineSchemaResource BaseSchema { get; set; }
    }
}
