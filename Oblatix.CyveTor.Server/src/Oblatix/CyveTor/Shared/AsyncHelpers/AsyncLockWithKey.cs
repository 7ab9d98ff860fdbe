/*
 * Gives each key its own SemaphoreSlim with a count of one, kept in a dictionary behind a monitor
 * lock, and counts the callers that hold or wait on each one. LockAsync raises the count before it
 * awaits, so a concurrent Leave cannot drop the entry in between. Leave lowers the count and, when
 * removal is enabled, removes the entry once the count reaches zero. The returned IDisposable runs
 * Leave once, however often it is disposed.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Oblatix.CyveTor.Shared.AsyncHelpers
{
    /// <summary>
    /// One asynchronous lock per key; callers with different keys do not wait for each other.
    /// </summary>
    public class AsyncLockWithKey
    {
        private readonly bool _removeUnusedLocks;
        private readonly Dictionary<string, (SemaphoreSlim Semaphore, int Users)> _locks = new Dictionary<string, (SemaphoreSlim, int)>();

        /// <param name="removeUnusedLocks">Forget a key's lock once nobody holds or waits for it.</param>
        public AsyncLockWithKey(bool removeUnusedLocks)
        {
            _removeUnusedLocks = removeUnusedLocks;
        }

        public async Task<IDisposable> LockAsync(string key, CancellationToken cancellationToken)
        {
            SemaphoreSlim semaphore;
            lock (_locks)
            {
                _locks.TryGetValue(key, out var entry);
                // A missing key gives a default tuple with a null semaphore and 0 users, so a new
                // semaphore is made and the count becomes 1.
                semaphore = entry.Semaphore ?? new SemaphoreSlim(1, 1);
                _locks[key] = (semaphore, entry.Users + 1);
            }

            try
            {
                await semaphore.WaitAsync(cancellationToken).ConfigureAwait(false);
            }
            catch
            {
                // A wait that was cancelled or failed never entered the semaphore, so only the
                // user count is dropped and nothing is released.
                Leave(key, false);
                throw;
            }

            return new Releaser(() => Leave(key, true));
        }

        private void Leave(string key, bool release)
        {
            lock (_locks)
            {
                var entry = _locks[key];
                if (release)
                    entry.Semaphore.Release();
                if (entry.Users == 1 && _removeUnusedLocks)
                    _locks.Remove(key);
                else
                    _locks[key] = (entry.Semaphore, entry.Users - 1);
            }
        }

        private class Releaser : IDisposable
        {
            private Action _release;

            public Releaser(Action release)
            {
                _release = release;
            }

            public void Dispose()
            {
                // Exchange clears the action atomically, so a second Dispose, even on another
                // thread, finds null and does nothing.
                Interlocked.Exchange(ref _release, null)?.Invoke();
            }
        }
    }
}
