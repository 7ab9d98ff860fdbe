/*
 * Adds a logging provider that appends lines to a file in the Logs directory under the global data
 * folder. The provider returns itself as the logger for every category. All categories therefore
 * share one writer, and a lock on that writer serializes the writes.
 */
using System;
using System.IO;
using Microsoft.Extensions.Logging;
using Oblatix.CyveTor.Shared.AppSettings;

namespace Oblatix.CyveTor.Shared.Logging
{
    public static class FileLoggerExtensions
    {
        /// <summary>
        /// Appends information and above to "Logs/{name}.log" under the data folder.
        /// </summary>
        public static ILoggingBuilder AddFileLogger(this ILoggingBuilder builder, GlobalAppSettings globalAppSettings, string name)
        {
            // The data folder comes from the global-scope settings snapshot. CreateDirectory does
            // nothing when the folder already exists.
            var folder = Path.Combine(globalAppSettings.GetSnapshotForGlobalScope().GetDataDir(), "Logs");
            Directory.CreateDirectory(folder);
            return builder.AddProvider(new FileLoggerProvider(Path.Combine(folder, name + ".log")));
        }

        private class FileLoggerProvider : ILoggerProvider, ILogger
        {
            private readonly StreamWriter _writer;

            public FileLoggerProvider(string path)
            {
                // Opened in append mode with read/write sharing, so other handles can open the
                // file while this one holds it. AutoFlush pushes each line out as soon as it is
                // written.
                _writer = new StreamWriter(new FileStream(path, FileMode.Append, FileAccess.Write, FileShare.ReadWrite)) { AutoFlush = true };
            }

            public ILogger CreateLogger(string categoryName) => this;

            public IDisposable BeginScope<TState>(TState state) => null;

            public bool IsEnabled(LogLevel logLevel) => logLevel >= LogLevel.Information;

            public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
            {
                if (!IsEnabled(logLevel))
                    return;
                // Each line holds the UTC time in round-trip format, the level and the formatted
                // message, followed by the exception on the next lines when there is one. The lock
                // keeps lines from different threads whole.
                lock (_writer)
                    _writer.WriteLine($"{DateTime.UtcNow:O} {logLevel} {formatter(state, exception)}{(exception == null ? "" : Environment.NewLine + exception)}");
            }

            public void Dispose()
            {
                // Taking the lock lets a write that is in progress finish before the stream
                // closes.
                lock (_writer)
                    _writer.Dispose();
            }
        }
    }
}
