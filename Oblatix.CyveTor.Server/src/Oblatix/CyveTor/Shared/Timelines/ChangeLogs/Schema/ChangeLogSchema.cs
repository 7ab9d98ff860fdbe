namespace Oblatix.CyveTor.Shared.Timelines.ChangeLogs.Schema
{
    /// <summary>
    /// There is no equality override, so ChangeLogSchemaHelper matches ChangeLogSchemas entries by
    /// reference.
    /// </summary>
    public class ChangeLogSchema
    {
        public ChangeLogSchemaType Type { get; }

        public ChangeLogSchema(ChangeLogSchemaType type)
        {
            Type = type;
        }
    }
}
