/*
 * Validation message severity and kinds; ConsoleWriter.Error serializes the Error value as the
 * number 0.
 */
namespace CyveTor.Server.Migrator.MigrationValidation
{
    public enum ValidationMessageType
    {
        Error = 0,
        Warning = 1
    }

    public enum ValidationType
    {
        DuplicateTimeline = 0,
        TimelineWithoutKey = 1,
        TimelineWithInvalidType = 2,
        TimelineWithInvalidClientVersion = 3
    }
}
