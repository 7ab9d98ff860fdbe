using CyveTor.Server.Migrator.Migration.Target.Schemas;

namespace CyveTor.Server.Migrator.Migration.Target.Dto
{
    public class TargetTimelineSchemaDto
    {
        public string Name { get; set; }

        public string Version { get; set; }

        public TargetTimelineSchemaDto BaseSchema { get; set; }

        public static TargetTimelineSchemaDto CreateFrom(TimelineSchema schema) => schema == null
            ? null
            : new TargetTimelineSchemaDto
            {
                Name = schema.Name,
                Version = schema.Version.ToString(),
                BaseSchema = CreateFrom(schema.BaseSchema)
            };
    }
}
