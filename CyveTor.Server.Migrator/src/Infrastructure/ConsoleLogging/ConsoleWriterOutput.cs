/*
 * Writes one message to the console, colored by entry type, and ends the line or leaves it open. A
 * foreground color is set only for Warning, Success and Error. The previous color is restored
 * afterwards, so later uncolored text keeps the terminal's own color.
 */
using System;
using Oblatix.CyveTor.Shared.Logging;

namespace CyveTor.Server.Migrator.Infrastructure.ConsoleLogging
{
    public class ConsoleWriterOutput : IConsoleWriterOutput
    {
        private readonly object _syncRoot = new object();

        public void Write(ConsoleWriterEntryType entryType, string entry, ConsoleLineEnding lineEnding)
        {
            lock (_syncRoot)
            {
                var color = GetColor(entryType);
                ConsoleColor? originalColor = null;
                if (color != null)
                {
                    originalColor = Console.ForegroundColor;
                    Console.ForegroundColor = (ConsoleColor)color;
                }
                // Only End and Continue are accepted here; ConsoleWriter.Write turns
                // PreferContinue into one of them before calling.
                switch (lineEnding)
                {
                    case ConsoleLineEnding.End:
                        Console.WriteLine(entry);
                        break;
                    case ConsoleLineEnding.Continue:
                        Console.Write(entry);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(lineEnding), lineEnding, null);
                }
                if (originalColor != null)
                {
                    Console.ForegroundColor = (ConsoleColor)originalColor;
                }
            }
        }

        private ConsoleColor? GetColor(ConsoleWriterEntryType entryType)
        {
            switch (entryType)
            {
                case ConsoleWriterEntryType.Info:
                    // Null means the current console color is left unchanged.
                    return null;
                case ConsoleWriterEntryType.Warning:
                    return ConsoleColor.Yellow;
                case ConsoleWriterEntryType.Success:
                    return ConsoleColor.Green;
                case ConsoleWriterEntryType.Error:
                    return ConsoleColor.Red;
                // Serializable has no case and reaches this default branch, which throws.
                default:
                    throw new ArgumentOutOfRangeException(nameof(entryType), entryType, null);
            }
        }
    }
}
