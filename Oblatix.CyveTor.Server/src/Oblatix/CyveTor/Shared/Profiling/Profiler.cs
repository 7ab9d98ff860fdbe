using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Oblatix.CyveTor.Shared.Logging;

namespace Oblatix.CyveTor.Shared.Profiling
{
    /// <summary>
    /// Times a task until it is disposed and writes the time to the debug log.
    /// </summary>
    public static class Profiler
    {
        public static IDisposable Task([CallerMemberName] string name = null) => new ProfilerTask(name);

        /// <summary>
        /// A task started outside a request; parameters are not logged.
        /// </summary>
        public static IDisposable NewTask(string name, object parameters) => new ProfilerTask(name);

        public static void Error(Exception exception, string message)
        {
            ApplicationLog.WriteError(message);
            ApplicationLog.WriteError(exception);
        }

        private class ProfilerTask : IDisposable
        {
            private readonly string _name;
            private readonly Stopwatch _stopwatch = Stopwatch.StartNew();

            public ProfilerTask(string name)
            {
                _name = name;
            }

            public void Dispose()
            {
                ApplicationLog.WriteDebug("{0}: {1} ms", _name, _stopwatch.ElapsedMilliseconds);
            }
        }
    }
}
