using System;

namespace CyveTor.Server.Migrator.Migration.Target.Schemas
{
    public class TimelineSchema
    {
        public string Name { get; }

        public Version Version { get; }

        public TimelineSchema BaseSchema { get; }

        public TimelineSchema(string name, Version version, TimelineSchema baseSchema = null)
        {
            Name = name;
            Version = version;
            BaseSchema = baseSchema;
        }
    }
}
