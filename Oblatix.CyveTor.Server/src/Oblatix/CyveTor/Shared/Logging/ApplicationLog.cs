/*
 * Routes every log call through one replaceable IApplicationLog that wraps a
 * Microsoft.Extensions.Logging logger. The static Write methods read Current at call time, so a
 * call made before SetLogger hits the null logger and one made after reaches the host's logger.
 * The wrapper formats the message itself before handing it on.
 */
using System;
using CyveTor.Server.Migrator.Infrastructure.Logging;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace Oblatix.CyveTor.Shared.Logging
{
    /// <summary>
    /// The program's log: writes through the host's logger factory once SetLogger has been called,
    /// and nowhere before that.
    /// </summary>
    public static class ApplicationLog
    {
        public static IApplicationLog Current { get; private set; } = new LoggerApplicationLog(NullLogger.Instance);

        public static void SetLogger(ILoggerFactory loggerFactory)
        {
            // A null factory falls back to the null logger, so Current is never left null.
            Current = new LoggerApplicationLog(loggerFactory?.CreateLogger("CyveTor") ?? NullLogger.Instance);
        }

        public static void WriteDebug(string format, params object[] args) => Current.WriteDebug(format, args);

        public static void WriteInfo(string format, params object[] args) => Current.WriteInfo(format, args);

        public static void WriteError(string format, params object[] args) => Current.WriteError(format, args);

        public static void WriteError(Exception ex) => Current.WriteError(ex);

        private class LoggerApplicationLog : IApplicationLog
        {
            private readonly ILogger _logger;

            public LoggerApplicationLog(ILogger logger)
            {
                _logger = logger;
            }

            public void WriteDebug(string format, params object[] args) => _logger.LogDebug(Format(format, args));

            public void WriteInfo(string format, params object[] args) => _logger.LogInformation(Format(format, args));

            /// <summary>
            /// Passes the text to the logger as it stands, with no string.Format step.
            /// </summary>
            public void WriteFormattedInfo(string format) => _logger.LogInformation(format);

            public void WriteError(string format, params object[] args) => _logger.LogError(Format(format, args));

            /// <summary>
            /// The exception's message becomes the log text, and the exception itself is attached
            /// for the provider to write.
            /// </summary>
            public void WriteError(Exception ex) => _logger.LogError(ex, ex.Message);

            /// <summary>
            /// Without arguments the format string is passed as is, so braces in a plain message
            /// cannot make string.Format throw. With arguments, ("{0}: {1} ms", "Load", 12) gives
            /// "Load: 12 ms".
            /// </summary>
            private static string Format(string format, object[] args) =>
                args == null || args.Length == 0 ? format : string.Format(format, args);
        }
    }
}
