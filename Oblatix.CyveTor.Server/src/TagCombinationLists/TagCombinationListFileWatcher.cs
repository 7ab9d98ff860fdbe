/*
 * Keeps the stored tag combination list in step with a source file when the source settings select
 * a file. Startup, a one-minute timer, file system events and watcher errors all restart a
 * one-second one-shot timer, so a burst of triggers collapses into one check. That check runs in a
 * scoped task that supplies a TagCombinationListService and takes an async lock. It reads the
 * source settings, imports the file if it changed, and creates or replaces the FileSystemWatcher
 * for that path. Any other source type clears the cached file state and removes the watcher.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Server.Web.ScopedTasks;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings.StartupArguments;
using Oblatix.CyveTor.Shared.AsyncHelpers;
using Oblatix.CyveTor.Shared.Logging;
using Oblatix.CyveTor.Shared.Profiling;
using Oblatix.CyveTor.Shared.StartupServices;
using Oblatix.CyveTor.Shared.Tags.TagsParser;
using Timer = System.Timers.Timer;

namespace Oblatix.CyveTor.Server.TagCombinationLists
{
    public class TagCombinationListFileWatcher : IStartupService
    {
        private readonly IScopedTaskRunner _scopedTaskRunner;
        private readonly ServerStartupArguments _startupArguments;
        private readonly Timer _checkTimer;
        private readonly Timer _checkDelayedTimer;
        private readonly List<string> _log = new List<string>();
        private readonly AsyncLock _checkLock = new AsyncLock();
        private FileSystemWatcher _watcher;
        private DateTimeOffset _lastCheckTime;
        private FileInfo _lastFileInfo;

        public TagCombinationListFileWatcher(IScopedTaskRunner scopedTaskRunner, ServerStartupArguments startupArguments)
        {
            _scopedTaskRunner = scopedTaskRunner;
            _startupArguments = startupArguments;
            _checkTimer = new Timer(TimeSpan.FromMinutes(1).TotalMilliseconds);
            _checkTimer.Elapsed += CheckTimer_Elapsed;
            // AutoReset is false, so the timer fires once per Start; CheckDelayed relies on this
            // to debounce.
            _checkDelayedTimer = new Timer(TimeSpan.FromSeconds(1).TotalMilliseconds) { AutoReset = false };
            _checkDelayedTimer.Elapsed += (sender, e) => { Check(); };
        }

        private void CheckTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            var watcherIsNull = _watcher == null;
            // While a watcher exists, the minute timer forces a check only about once an hour.
            // Without one, as for a non-file source or after a watcher failure, it checks every
            // minute.
            var shouldCheckAgain = _lastCheckTime < Clock.Now().Subtract(TimeSpan.FromHours(1));
            if (watcherIsNull || shouldCheckAgain)
            {
                StartCheck();
            }
        }

        public Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken)
        {
            _checkTimer.Start();
            StartCheck();
            return Task.FromResult(StartupServiceStartResult.Started);
        }

        public Task StopAsync(CancellationToken cancellationToken)
        {
            // Timers stop first, so no further delayed check is queued before the watcher is
            // disposed.
            _checkDelayedTimer.Stop();
            _checkTimer.Stop();
            DisposeWatcher();
            return Task.FromResult(true);
        }

        public void StartCheck()
        {
            CheckDelayed();
        }

        private void CheckDelayed()
        {
            // Stop then Start restarts the one-second countdown, so each new trigger pushes the
            // check back. A burst of change events therefore yields one check, one second after
            // the last event.
            _checkDelayedTimer.Stop();
            _checkDelayedTimer.Start();
        }

        /// <summary>
        /// This is async void because a timer event calls it and nothing awaits it, so every
        /// exception must be caught and logged here.
        /// </summary>
        private async void Check()
        {
            using (Profiler.NewTask("TagCombinationListFileWatcher.Check", null))
            {
                try
                {
                    await _scopedTaskRunner.ExecuteAsync<TagCombinationListService>(a => CheckAsync(a, CancellationToken.None), CancellationToken.None).ConfigureAwait(false);
                }
                catch (Exception e)
                {
                    ApplicationLog.WriteError(e);
                }
            }
        }

        public async Task CheckAsync(TagCombinationListService tagCombinationListService, CancellationToken cancellationToken)
        {
            // One check at a time, so a timer firing during a save does not race the watcher.
            using var _ = await _checkLock.LockAsync(cancellationToken).ConfigureAwait(false);
            var sourceSettings = await tagCombinationListService.GetSourceSettingsAsync(cancellationToken).ConfigureAwait(false);

            switch (sourceSettings.SourceType)
            {
                case TagCombinationListSourceType.File:
                    await StartCheckingAsync(tagCombinationListService, sourceSettings.SourceFilePath, cancellationToken).ConfigureAwait(false);
                    break;
                default:
                    // Clearing the cached file info means that switching back to a file source
                    // forces a full re-read and a new watcher.
                    _lastCheckTime = DateTimeOffset.MinValue;
                    _lastFileInfo = null;
                    DisposeWatcher();
                    break;
            }
        }

        /// <summary>
        /// The file is imported before the watcher is set up. If creating the watcher throws, for
        /// example because the directory does not exist, the error is logged and no watcher is
        /// left, so the minute timer keeps retrying.
        /// </summary>
        private async Task StartCheckingAsync(TagCombinationListService tagCombinationListService, string filePath, CancellationToken cancellationToken)
        {
            await UpdateFromFileAsync(tagCombinationListService, filePath, cancellationToken).ConfigureAwait(false);

            try
            {
                // A watcher on another file, from an earlier source path, is replaced.
                if (_watcher != null && (_watcher.Path != Path.GetDirectoryName(filePath) || _watcher.Filter != Path.GetFileName(filePath)))
                {
                    DisposeWatcher();
                }

                if (_watcher == null)
                {
                    _watcher = new FileSystemWatcher(Path.GetDirectoryName(filePath), Path.GetFileName(filePath));
                    _watcher.Changed += Watcher_Changed;
                    _watcher.Created += Watcher_Changed;
                    _watcher.Deleted += Watcher_Changed;
                    _watcher.Renamed += Watcher_Changed;
                    _watcher.Error += Watcher_Error;
                    _watcher.EnableRaisingEvents = true;
                }
            }
            catch (Exception e)
            {
                ApplicationLog.WriteError(e);

                DisposeWatcher();
            }
        }

        private void DisposeWatcher()
        {
            if (_watcher != null)
            {
                _watcher.Dispose();
                _watcher = null;
            }
        }

        private void Watcher_Changed(object sender, FileSystemEventArgs e)
        {
            CheckDelayed();
        }

        /// <summary>
        /// The failed watcher is dropped and a check is queued; StartCheckingAsync then builds a
        /// new one.
        /// </summary>
        private void Watcher_Error(object sender, ErrorEventArgs e)
        {
            ApplicationLog.WriteError(e.GetException());
            DisposeWatcher();
            CheckDelayed();
        }

        /// <summary>
        /// Reads the whole file, parses it with LineParser and saves the result. A missing file
        /// counts as a finished check and leaves the stored list unchanged. Any exception is logged
        /// and leaves _lastFileInfo and _lastCheckTime untouched, so a later check retries the
        /// import.
        /// </summary>
        private async Task UpdateFromFileAsync(TagCombinationListService tagCombinationListService, string filePath, CancellationToken cancellationToken)
        {
            try
            {
                if (!File.Exists(filePath))
                {
                    _lastCheckTime = Clock.Now();
                    return;
                }

                var fileInfo = new FileInfo(filePath);
                // Refresh loads the current size and write time before they are compared.
                fileInfo.Refresh();
                // Skips reparsing when path, size and last write time match the last successful
                // import.
                if (_lastFileInfo != null && fileInfo.FullName == _lastFileInfo.FullName && fileInfo.Length == _lastFileInfo.Length && fileInfo.LastWriteTimeUtc == _lastFileInfo.LastWriteTimeUtc)
                {
                    _lastCheckTime = Clock.Now();
                    return;
                }

                var fileText = File.ReadAllText(filePath);
                await tagCombinationListService.SaveAsync(LineParser.ParseTagCombinationLists(fileText), cancellationToken).ConfigureAwait(false);

                // This is recorded only after SaveAsync succeeds, so a failed save is never
                // mistaken for an unchanged file.
                _lastFileInfo = fileInfo;
                _lastCheckTime = Clock.Now();
            }
            catch (Exception e)
            {
                ApplicationLog.WriteError(e);
            }
        }
    }
}
