/*
 * Writes Info, Warning, Success and Error messages to the console and copies each one to the
 * application log. When UseSerializableOutput is set, plain messages stay off the console and only
 * Error or Serializable emit a JSON line. Every console line goes through the private Write, which
 * hands it to the settable Output under a shared lock. Write also records whether the cursor was
 * left mid-line, so EndLine and EmptyLine can close a line left open before a block starts.
 */
using System;
using Oblatix.CyveTor.Shared.Logging;
using CyveTor.Server.Migrator.Infrastructure.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace CyveTor.Server.Migrator.Infrastructure.ConsoleLogging
{
    public static class ConsoleWriter
    {
        public static bool UseNewLineInsteadPreferContinue { get; set; }

        public static bool UseSerializableOutput { get; set; }

        public static string Serializer { get; set; }

        public static IConsoleWriterOutput Output { get; set; } = new ConsoleWriterOutput();

        public static void Info(string entry, ConsoleLineEnding lineEnding = ConsoleLineEnding.End)
        {
            // The finally block runs even after the early return, so the application log gets the
            // entry whether or not anything reaches the console.
            try
            {
                if (UseSerializableOutput)
                {
                    return;
                }
                Write(ConsoleWriterEntryType.Info, entry, lineEnding);
            }
            finally
            {
                ApplicationLog.WriteInfo(entry);
            }
        }

        public static void Warning(string entry, ConsoleLineEnding lineEnding = ConsoleLineEnding.End)
        {
            try
            {
                if (UseSerializableOutput)
                {
                    return;
                }
                // Warnings are written to the application log through WriteError.
                Write(ConsoleWriterEntryType.Warning, entry, lineEnding);
            }
            finally
            {
                ApplicationLog.WriteError(entry);
            }
        }

        public static void Success(string entry)
        {
            try
            {
                if (UseSerializableOutput)
                {
                    return;
                }
                // Success and Error are framed by blank lines; the first EmptyLine also ends any
                // line a PreferContinue write left open.
                EmptyLine();
                Write(ConsoleWriterEntryType.Success, entry, ConsoleLineEnding.End);
                EmptyLine();
            }
            finally
            {
                ApplicationLog.WriteInfo(entry);
            }
        }

        public static void Error(string entry, bool isHandledWithSerialization = false)
        {
            try
            {
                if (UseSerializableOutput)
                {
                    if (isHandledWithSerialization)
                    {
                        return;
                    }
                    // With Serializer "json", Error("boom") writes {"type":0,"message":"boom"},
                    // since Newtonsoft writes the enum as its number; a null message is dropped,
                    // giving {"type":0}.
                    Serializable(new
                    {
                        type = MigrationValidation.ValidationMessageType.Error,
                        message = entry
                    });
                    return;
                }
                EmptyLine();
                Write(ConsoleWriterEntryType.Error, entry, ConsoleLineEnding.End);
                EmptyLine();
            }
            finally
            {
                ApplicationLog.WriteError(entry);
            }
        }

        /// <summary>
        /// The camel-case resolver lowercases the first letter of property names, and null
        /// properties are left out of the JSON.
        /// </summary>
        private static readonly JsonSerializerSettings DefaultJsonSettings = new JsonSerializerSettings
        {
            ContractResolver = new CamelCasePropertyNamesContractResolver(),
            NullValueHandling = NullValueHandling.Ignore
        };

        public static void Serializable(object entry)
        {
            if (!UseSerializableOutput)
            {
                return;
            }
            string result;
            // Serializer must be set while serializable output is on: a null value makes ToLower
            // throw NullReferenceException, and any value other than "json", in any letter case,
            // throws ArgumentOutOfRangeException.
            if (Serializer.ToLower() == "json")
            {
                result = JsonConvert.SerializeObject(entry, DefaultJsonSettings);
            }
            else
            {
                throw new ArgumentOutOfRangeException($"Unrecognized serializer '{Serializer}'");
            }

            Write(ConsoleWriterEntryType.Info, result, ConsoleLineEnding.End);
        }

        public static void EndLine()
        {
            lock (_syncRoot)
            {
                // A newline is written only when the last write was Continue; after an End write
                // this does nothing.
                if (!_isOnNewLine)
                {
                    Write(ConsoleWriterEntryType.Info, string.Empty, ConsoleLineEnding.End);
                    _isOnNewLine = true;
                }
            }
        }

        public static void EmptyLine()
        {
            lock (_syncRoot)
            {
                // The lock is reentrant, so the nested EndLine and Write calls on the same thread
                // take it again without blocking.
                EndLine();
                Write(ConsoleWriterEntryType.Info, string.Empty, ConsoleLineEnding.End);
            }
        }

        private static readonly object _syncRoot = new object();
        /// <summary>
        /// Starts true, so EndLine adds nothing before the first message.
        /// </summary>
        private static bool _isOnNewLine = true;

        private static void Write(ConsoleWriterEntryType entryType, string entry, ConsoleLineEnding lineEnding)
        {
            if (lineEnding == ConsoleLineEnding.PreferContinue)
            {
                // With Info("Copying", PreferContinue) and the flag false, the text stays on the
                // line; with the flag true, it ends the line.
                lineEnding = UseNewLineInsteadPreferContinue ? ConsoleLineEnding.End : ConsoleLineEnding.Continue;
            }

            lock (_syncRoot)
            {
                Output.Write(entryType, entry, lineEnding);
                // Set inside the same lock as the output call, so the flag always matches the last
                // line written.
                _isOnNewLine = lineEnding == ConsoleLineEnding.End;
            }
        }
    }
}
