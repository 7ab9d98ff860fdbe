using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Oblatix.CyveTor.Shared.AppSettings
{
    /// <summary>
    /// Changes the settings stored at one scope; reads see the defaults, the stored values and the
    /// changes made so far. Nothing is stored before CommitAsync, and other updaters wait until
    /// this one is disposed.
    /// </summary>
    public interface IGlobalAppSettingsUpdater : IGlobalAppSettingsSnapshot, IDisposable
    {
        void Set(string key, object value);

        void Delete(string rootKey);

        IEnumerable<string> GetAllRootKeys();

        Task CommitAsync(CancellationToken cancellationToken = default);
    }
}
