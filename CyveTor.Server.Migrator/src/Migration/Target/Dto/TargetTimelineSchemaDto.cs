/*
 * Copies a change log schema type, with its whole chain of base types, into a serializable shape
 * that keeps the version as text.
 */
using Oblatix.CyveTor.Shared.Timelines.ChangeLogs.Schema;

namespace CyveTor.Server.Migrator.Migration.Target.Dto
{
    public class TargetTimelineSchemaDto
    {
        public string Name { get; set; }

        public string Version { get; set; }

        public TargetTimelineSchemaDto BaseSchema { get; set; }

        /// <summary>
        /// Recurses through BaseType until it is null, so a type without a base gives one level and
        /// a derived type nests its base under BaseSchema.
        /// </summary>
        public static TargetTimelineSchemaDto CreateFrom(ChangeLogSchemaType schema) => schema == null
            ? null
            : new TargetTimelineSchemaDto
            {
                Name = schema.Name,
                Version = schema.Version.ToString(),
                BaseSchema = CreateFrom(schema.BaseType)
            };
    }
}
