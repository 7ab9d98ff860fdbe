using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Oblatix.CyveTor.Shared.AppSettings
{
    /// <summary>
    /// The program's settings: defaults, overlaid by what is stored for each scope (global, then
    /// user), overlaid by the read-only sources (the command line, the listening URL); snapshots
    /// see the scopes of the current call.
    /// </summary>
    public class GlobalAppSettings
    {
        /// <summary>
        /// _syncRoot guards the source and subscriber lists and the _stored reference.
        /// </summary>
        private readonly object _syncRoot = new object();
        private readonly List<MemorySettingsSource> _readOnlySources = new List<MemorySettingsSource>();
        private readonly List<Action<IGlobalAppSettingsSnapshot>> _subscribers = new List<Action<IGlobalAppSettingsSnapshot>>();
        /// <summary>
        /// Allows one updater at a time. It is taken in GetUpdaterAsync and released only by the
        /// updater's Dispose, so an undisposed updater blocks every later one.
        /// </summary>
        private readonly SemaphoreSlim _updateLock = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Replaced whole on each save and never changed in place.
        /// </summary>
        private Dictionary<SettingsScope, DynamicSettings> _stored = new Dictionary<SettingsScope, DynamicSettings>();
        private IAppSettingsStore _store;

        public DynamicSettings Defaults { get; set; } = new DynamicSettings();

        public ISettingsScopesAccessor ScopesAccessor { get; set; }

        public void AddReadOnlySource(MemorySettingsSource source)
        {
            lock (_syncRoot)
                _readOnlySources.Add(source);
            // Subscribers are called after the lock is released.
            Publish();
        }

        /// <summary>
        /// Memory sources are never out of date, so both values of the flag read the same.
        /// </summary>
        public IGlobalAppSettingsSnapshot GetSnapshot(bool ignoreOutdatedReadOnlySources = true)
        {
            // Outside a request the accessor gives null, and the global scope is used.
            return CreateSnapshot(ScopesAccessor?.Scopes ?? SettingsScope.GlobalScopes);
        }

        public IGlobalAppSettingsSnapshot GetSnapshotForGlobalScope()
        {
            return CreateSnapshot(SettingsScope.GlobalScopes);
        }

        /// <summary>
        /// The callback gets a global-scope snapshot after every change.
        /// </summary>
        public void Subscribe(Action<IGlobalAppSettingsSnapshot> onChanged)
        {
            lock (_syncRoot)
                _subscribers.Add(onChanged);
        }

        /// <summary>
        /// Reads what the store holds and keeps it there from now on.
        /// </summary>
        public async Task LoadAsync(IAppSettingsStore store, CancellationToken cancellationToken)
        {
            // The store becomes the save target only after it has loaded.
            var stored = await store.LoadAllAsync(cancellationToken);
            lock (_syncRoot)
            {
                _store = store;
                _stored = stored;
            }
            Publish();
        }

        /// <summary>
        /// An updater for the most specific scope of the current call.
        /// </summary>
        public Task<IGlobalAppSettingsUpdater> GetUpdaterAsync(CancellationToken cancellationToken) =>
            GetUpdaterAsync(ScopesAccessor?.Scopes ?? SettingsScope.GlobalScopes, cancellationToken);

        public Task<IGlobalAppSettingsUpdater> GetUpdaterForGlobalScopeAsync(CancellationToken cancellationToken = default) =>
            GetUpdaterAsync(SettingsScope.GlobalScopes, cancellationToken);

        public async Task<IGlobalAppSettingsUpdater> GetUpdaterAsync(SettingsScope[] scopes, CancellationToken cancellationToken)
        {
            // Waits until the previous updater is disposed. If cancelled while waiting, this
            // throws without holding the lock.
            await _updateLock.WaitAsync(cancellationToken);
            // Changes go to the last, most specific scope. An empty array throws here while the
            // lock is held.
            return new Updater(this, scopes.Last());
        }

        private DynamicSettings GetScopeSettings(SettingsScope scope)
        {
            lock (_syncRoot)
                return _stored.TryGetValue(scope, out var settings) ? settings : null;
        }

        private async Task SaveAsync(SettingsScope scope, DynamicSettings settings, CancellationToken cancellationToken)
        {
            // The store is written first. If that fails, memory and subscribers keep the old
            // values. Without a store, changes live in memory only.
            if (_store != null)
                await _store.SaveAsync(scope, settings, cancellationToken);
            lock (_syncRoot)
                _stored = new Dictionary<SettingsScope, DynamicSettings>(_stored) { [scope] = settings };
            Publish();
        }

        private void Publish()
        {
            Action<IGlobalAppSettingsSnapshot>[] subscribers;
            lock (_syncRoot)
                subscribers = _subscribers.ToArray();
            // Subscribers always get the global scope, whatever the scopes of the current call.
            var snapshot = GetSnapshotForGlobalScope();
            // A subscriber that throws skips the ones after it. The exception reaches the caller
            // after the save is already done.
            foreach (var subscriber in subscribers)
                subscriber(snapshot);
        }

        private IGlobalAppSettingsSnapshot CreateSnapshot(SettingsScope[] scopes) => new Snapshot(GetSettings(scopes));

        internal DynamicSettings GetSettings(SettingsScope[] scopes)
        {
            var settings = Defaults;
            // Scopes merge in order, so later ones win. Scopes with nothing stored are skipped.
            foreach (var scopeSettings in scopes.Select(GetScopeSettings).Where(i => i != null))
                settings = settings.Merge(scopeSettings);
            lock (_syncRoot)
                return _readOnlySources.Aggregate(settings, (r, c) => r.Merge(c.Settings));
        }

        private class Updater : IGlobalAppSettingsUpdater
        {
            private readonly GlobalAppSettings _owner;
            private readonly SettingsScope _scope;
            private DynamicSettings _settings;
            private bool _disposed;

            public Updater(GlobalAppSettings owner, SettingsScope scope)
            {
                _owner = owner;
                _scope = scope;
                // Starts from this scope's stored values only. Defaults and other scopes are not
                // copied in.
                _settings = owner.GetScopeSettings(scope) ?? new DynamicSettings();
            }

            /// <summary>
            /// Pending values over the defaults. Other scopes and read-only sources are not
            /// included.
            /// </summary>
            public T Get<T>(string key) => _owner.Defaults.Merge(_settings).Get<T>(key);

            public void Set(string key, object value) => _settings = _settings.Update(key, value);

            /// <summary>
            /// Takes a top-level key only. A dotted key is not split.
            /// </summary>
            public void Delete(string rootKey)
            {
                var root = _settings.ToJObject();
                root.Remove(rootKey);
                _settings = new DynamicSettings(root.ToString());
            }

            /// <summary>
            /// Root keys of this scope's values only, not of the defaults.
            /// </summary>
            public IEnumerable<string> GetAllRootKeys() => _settings.ToJObject().Properties().Select(i => i.Name).ToArray();

            /// <summary>
            /// May be called more than once. The lock stays held until Dispose.
            /// </summary>
            public Task CommitAsync(CancellationToken cancellationToken = default) => _owner.SaveAsync(_scope, _settings, cancellationToken);

            public void Dispose()
            {
                // Guarded so that a second Dispose cannot release the lock twice and let two
                // updaters run.
                if (_disposed)
                    return;
                _disposed = true;
                _owner._updateLock.Release();
            }
        }

        private class Snapshot : IGlobalAppSettingsSnapshot
        {
            private readonly DynamicSettings _settings;

            public Snapshot(DynamicSettings settings)
            {
                _settings = settings;
            }

            public T Get<T>(string key) => _settings.Get<T>(key);
        }
    }
}
