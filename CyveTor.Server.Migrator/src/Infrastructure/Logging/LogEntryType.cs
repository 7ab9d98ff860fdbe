/*
 * Two enums hold the same numbers: Error 1, Info 2, Debug 3.
 */
namespace CyveTor.Server.Migrator.Infrastructure.Logging
{
    public enum LogEntryType
    {
        Error = 1,
        Info = 2,
        Debug = 3,
    }

    public enum LoggingLevel
    {
        Error = 1,
        Info = 2,
        Debug = 3,
    }
}
