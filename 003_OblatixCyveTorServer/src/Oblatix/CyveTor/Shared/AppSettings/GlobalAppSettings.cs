using System;
using System.Collections.Generic;
using System.Linq;

namespace Oblatix.CyveTor.Shared.AppSettings
{
    /// <summary>
    /// The program's settings: defaults, overlaid by the read-only sources (the command line, the
    /// listening URL); snapshots see the scopes of the current call.
    /// </summary>
    public class GlobalAppSettings
    {
        private readonly object _syncRoot = new object();
        private readonly List<MemorySettingsSource> _readOnlySources = new List<MemorySettingsSource>();
        private readonly List<Action<IGlobalAppSettingsSnapshot>> _subscribers = new List<Action<IGlobalAppSettingsSnapshot>>();

        public DynamicSettings Defaults { get; set; } = new DynamicSettings();

        public ISettingsScopesAccessor ScopesAccessor { get; set; }

        public void AddReadOnlySource(MemorySettingsSource source)
        {
            lock (_syncRoot)
                _readOnlySources.Add(source);
            Publish();
        }

        /// <summary>
        /// Memory sources are never out of date, so both values of the flag read the same.
        /// </summary>
        public IGlobalAppSettingsSnapshot GetSnapshot(bool ignoreOutdatedReadOnlySources = true)
        {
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

        protected virtual DynamicSettings GetScopeSettings(SettingsScope scope) => null;

        protected void Publish()
        {
            Action<IGlobalAppSettingsSnapshot>[] subscribers;
            lock (_syncRoot)
                subscribers = _subscribers.ToArray();
            var snapshot = GetSnapshotForGlobalScope();
            foreach (var subscriber in subscribers)
                subscriber(snapshot);
        }

        private IGlobalAppSettingsSnapshot CreateSnapshot(SettingsScope[] scopes) => new Snapshot(GetSettings(scopes));

        internal DynamicSettings GetSettings(SettingsScope[] scopes)
        {
            var settings = Defaults;
            foreach (var scopeSettings in scopes.Select(GetScopeSettings).Where(i => i != null))
                settings = settings.Merge(scopeSettings);
            lock (_syncRoot)
                return _readOnlySources.Aggregate(settings, (r, c) => r.Merge(c.Settings));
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
