/*
 * Declares the line-ending choices, the message kinds and the single-method output contract that
 * ConsoleWriter writes through.
 */
using Oblatix.CyveTor.Shared.Logging;

namespace CyveTor.Server.Migrator.Infrastructure.ConsoleLogging
{
    public enum ConsoleLineEnding
    {
        End,
        Continue,
        PreferContinue
    }

    public enum ConsoleWriterEntryType
    {
        Info,
        Warning,
        Success,
        Error,
        Serializable
    }

    public interface IConsoleWriterOutput
    {
        void Write(ConsoleWriterEntryType entryType, string entry, ConsoleLineEnding lineEnding);
    }
}
