/*
 * Stores the latest stopwatch state per user and environment in a concurrent dictionary, so
 * requests that run at once can set and read it.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using Oblatix.CyveTor.Server.Resources;
using Oblatix.CyveTor.Shared.SystemInformation;

namespace Oblatix.CyveTor.Server.ClientStates
{
    /// <summary>
    /// The last stopwatch state that each user's client reported, one per environment; kept in
    /// memory only.
    /// </summary>
    public class ClientStateContainer
    {
        private readonly ConcurrentDictionary<(int UserId, string EnvironmentId), StopwatchStateResource> _stopwatchStates = new ConcurrentDictionary<(int, string), StopwatchStateResource>();

        public void Set(int userId, SystemEnvironment environment, StopwatchStateResource stopwatchState)
        {
            // A null environment gives a null environment id, so states sent without an
            // environment share one slot per user; a later Set replaces the earlier state.
            _stopwatchStates[(userId, environment?.EnvironmentId)] = stopwatchState;
        }

        public StopwatchStateResource Get(int userId, SystemEnvironment environment)
        {
            // Returns null when nothing was set for this user and environment.
            return _stopwatchStates.GetValueOrDefault((userId, environment?.EnvironmentId));
        }
    }
}
