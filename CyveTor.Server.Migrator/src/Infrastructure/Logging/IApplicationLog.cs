/*
 * Declares the application log contract, with format strings and arguments, and a timed file lock
 * that returns an IDisposable.
 */
using System;
using Oblatix.CyveTor.Shared.Logging.LogEntries;

namespace CyveTor.Server.Migrator.Infrastructure.Logging
{
    public interface IApplicationLog
    {
        void WriteDebug(string format, params object[] args);

        void WriteInfo(string format, params object[] args);

        void WriteFormattedInfo(string format);

        void WriteError(string format, params object[] args);

        void WriteError(Exception ex);
    }

    public interface IFileLocker
    {
        IDisposable Lock(TimeSpan timeout);
    }
}
