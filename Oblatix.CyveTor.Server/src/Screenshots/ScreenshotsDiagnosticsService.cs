  /*
   * Reports on and deletes screenshot data by combining two sources: screenshot documents in the
   * database and per-device capture directories in storage. GetAllScreenshotEnvironmentData merges
   * both sources into distinct user/storage pairs. Each pair then becomes a diagnostics row or is
   * passed to DeleteScreenshotsFolderAndDocumentAsync, which removes the device folder and then
   * the database document. Deletions run under a keyed async lock whose key depends on the entry
   * point: a fixed string, an environment id, a user id or a computed user/environment id. Only
   * calls that use the same key exclude each other.
   */
  using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Shared.AsyncHelpers;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.Screenshots.Caching.StorageCache;
using Oblatix.CyveTor.Shared.Screenshots.Storage;
using Oblatix.CyveTor.Shared.Screenshots.Storage.Entities;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Screenshots
{
    public class ScreenshotsDiagnosticsService
    {
        private readonly ScreenshotDeviceService _screenshotDeviceService;
        private readonly ScreenshotUserService _screenshotUserService;
        private readonly ScreenshotsDatabase _screenshotsDatabase;
        private readonly ScreenshotStorageCacheService _screenshotStorageCacheService;

        /// <summary>
        /// Shared by every delete method, each of which locks on its own key, so two deletions wait
        /// for each other only when their keys are equal.
        /// </summary>
        private readonly AsyncLockWithKey _updateLock = new AsyncLockWithKey(true);

        public ScreenshotsDiagnosticsService(ScreenshotDeviceService screenshotDeviceService,
            ScreenshotUserService screenshotUserService,
            ScreenshotsDatabase screenshotsDatabase,
            ScreenshotStorageCacheService screenshotStorageCacheService)
        {
            _screenshotDeviceService = screenshotDeviceService;
            _screenshotUserService = screenshotUserService;
            _screenshotsDatabase = screenshotsDatabase;
            _screenshotStorageCacheService = screenshotStorageCacheService;
        }

        /// <summary>
        /// A null userIds reports on every document and device; otherwise only the listed ids are
        /// covered, and each must parse as an integer. getDeviceSystemName turns a document's
        /// environment id into a device name.
        /// </summary>
        public async Task<ScreenshotsDiagnosticsViewModel[]> GetScreenshotsDiagnosticsAsync(string[]? userIds,
            Func<string, string> getDeviceSystemName, Dictionary<int, ServerUser> allUsers,
            CancellationToken cancellationToken)
        {
            ScreenshotDocument[] screenshotDocuments;
            DeviceCaptureDirectory[] captureDirectories;

            if (userIds == null)
            {
                screenshotDocuments = await _screenshotsDatabase.GetAllAsync(cancellationToken)
                    .ConfigureAwait(false);
                captureDirectories = await _screenshotDeviceService.GetDevicesAsync(cancellationToken)
                    .ConfigureAwait(false);
            }
            else
            {
                var documents = new List<ScreenshotDocument>();
                // Users are queried in batches of 100 ids per database call.
                foreach (var batch in userIds.Batch(100))
                {
                    documents.AddRange(
                        await _screenshotsDatabase.GetByUsersAsync(batch, cancellationToken).ConfigureAwait(false));
                }

                screenshotDocuments = documents.ToArray();
                // Each id goes through int.Parse, so a non-numeric id throws FormatException here.
                captureDirectories = await _screenshotDeviceService
                    .GetDevicesAsync(userIds.Select(int.Parse).Cast<int?>().ToArray(), cancellationToken)
                    .ConfigureAwait(false);
            }
            
            // Yields one row per distinct user/storage pair found in either source. A pair with
            // only a directory or only a document still appears, with the missing side's fields
            // left null or empty.
            var result = GetAllScreenshotEnvironmentData(screenshotDocuments, captureDirectories);
            return result.Select(a =>
                {
                    // The directory's integer user id is compared as a string against the pair's
                    // user id.
                    var dir =
                        captureDirectories.FirstOrDefault(i =>
                            i.UserId.ToString() == a.UserId && i.StorageId == a.StorageId);
                    var document =
                        screenshotDocuments.FirstOrDefault(s => s.UserId == a.UserId && s.StorageId == a.StorageId);

                    return new ScreenshotsDiagnosticsViewModel
                    {
                        DatabaseId = document?.EnvironmentId,
                        UserId = a.UserId,
                        StorageId = a.StorageId,
                        Dir = dir?.Directory ?? string.Empty,
                        DeviceSystemName = document?.EnvironmentId == null
                            ? null
                            : getDeviceSystemName(document.EnvironmentId),
                        ScreenshotTime = document?.ScreenshotTime,
                        UpdatedUtcTime = document?.UpdatedUtcTime,
                        Username = allUsers.ContainsKey(int.Parse(a.UserId))
                            ? allUsers[int.Parse(a.UserId)].DisplayName
                            : null,
                        Usage = dir == null ? 0 : _screenshotStorageCacheService.GetDeviceSize(dir)
                    };
                })
                .ToArray();
        }

        /// <summary>
        /// Deletes every document and every capture directory, pair by pair.
        /// </summary>
        public async Task DeleteScreenshotsAsync(CancellationToken cancellationToken)
        {
            var screenshotDocuments = await _screenshotsDatabase.GetAllAsync(cancellationToken).ConfigureAwait(false);
            var captureDirectories =
                await _screenshotDeviceService.GetDevicesAsync(cancellationToken).ConfigureAwait(false);
            var result = GetAllScreenshotEnvironmentData(screenshotDocuments, captureDirectories);

            // Locks on one fixed key rather than on a user or environment.
            using (await _updateLock.LockAsync("ScreenshotDocuments", cancellationToken).ConfigureAwait(false))
            {
                foreach (var screenshotEnvironmentDataItem in result)
                {
                    // The document is matched on the pair's user and storage id, as users may
                    // share a storage id.
                    var document =
                        screenshotDocuments.SingleOrDefault(a => a.UserId == screenshotEnvironmentDataItem.UserId && a.StorageId == screenshotEnvironmentDataItem.StorageId);
                    await DeleteScreenshotsFolderAndDocumentAsync(screenshotEnvironmentDataItem.UserId,
                        screenshotEnvironmentDataItem.StorageId, document?.EnvironmentId, cancellationToken).ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// Deletes every document of one environment, across all users.
        /// </summary>
        public async Task DeleteScreenshotsAsync(string environmentId, CancellationToken cancellationToken)
        {
            var screenshotDocuments =
                (await _screenshotsDatabase.GetAllAsync(cancellationToken).ConfigureAwait(false))
                .Where(a => a.EnvironmentId == environmentId).ToArray();
            // No directories are passed in, so only storage ids recorded in these documents are
            // deleted; folders that have no document are left in place.
            var screenshotEnvironmentData =
                GetAllScreenshotEnvironmentData(screenshotDocuments, Array.Empty<DeviceCaptureDirectory>());

            // Locks on the environment id itself.
            using (await _updateLock.LockAsync(environmentId, cancellationToken).ConfigureAwait(false))
            {
                foreach (var screenshotEnvironmentDataItem in screenshotEnvironmentData)
                {
                    await DeleteScreenshotsFolderAndDocumentAsync(screenshotEnvironmentDataItem.UserId, screenshotEnvironmentDataItem.StorageId, environmentId, cancellationToken)
                        .ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// Deletes one user's folders and documents under the user-id lock, then removes the user
        /// record.
        /// </summary>
        public async Task DeleteScreenshotsForUserAsync(string userId, CancellationToken cancellationToken)
        {
            var screenshotDocuments =
                (await _screenshotsDatabase.GetByUserAsync(userId, cancellationToken).ConfigureAwait(false))
                .ToArray();
            var captureDirectories =
                (await _screenshotDeviceService.GetDevicesAsync(new int?[] {int.Parse(userId)}, cancellationToken)
                    .ConfigureAwait(false)).ToArray();
            var screenshotEnvironmentData = GetAllScreenshotEnvironmentData(screenshotDocuments, captureDirectories);

            using (await _updateLock.LockAsync(userId, cancellationToken).ConfigureAwait(false))
            {
                foreach (var screenshotEnvironmentDataItem in screenshotEnvironmentData)
                {
                    // Matching on storage id alone is enough because both sources are already
                    // limited to this user; duplicate storage ids make SingleOrDefault throw.
                    var document =
                        screenshotDocuments.SingleOrDefault(a => a.StorageId == screenshotEnvironmentDataItem.StorageId);
                    await DeleteScreenshotsFolderAndDocumentAsync(screenshotEnvironmentDataItem.UserId,
                        screenshotEnvironmentDataItem.StorageId, document?.EnvironmentId, cancellationToken).ConfigureAwait(false);
                }
            }
            // Runs after the lock is released, once every folder and document of the user has been
            // deleted.
            await _screenshotUserService.DeleteUserAsync(int.Parse(userId), cancellationToken).ConfigureAwait(false);
        }
        
        /// <summary>
        /// The document is fetched inside the lock, so the delete acts on the document as it is at
        /// that moment.
        /// </summary>
        public async Task DeleteScreenshotsAsync(string userId, string environmentId, CancellationToken cancellationToken)
        {
            using (await _updateLock
                .LockAsync(ScreenshotDocumentDto.CreateComputedId(userId, environmentId), cancellationToken)
                .ConfigureAwait(false))
            {
                var document =
                    await _screenshotsDatabase.GetAsync(userId, environmentId, cancellationToken).ConfigureAwait(false);
                // When no document exists, all three arguments are null and the helper does
                // nothing.
                await DeleteScreenshotsFolderAndDocumentAsync(document?.UserId, document?.StorageId, document?.EnvironmentId,
                    cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Deletes a folder by an explicit storage id, under the same key as the user/environment
        /// delete, so the two cannot interleave for one pair.
        /// </summary>
        public async Task DeleteScreenshotFolderAsync(string userId, string environmentId, string storageId,
            CancellationToken cancellationToken)
        {
            using (await _updateLock
                .LockAsync(ScreenshotDocumentDto.CreateComputedId(userId, environmentId), cancellationToken)
                .ConfigureAwait(false))
            {
                await DeleteScreenshotsFolderAndDocumentAsync(userId, storageId, environmentId, cancellationToken)
                    .ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Document user ids are parsed to int? so both anonymous types match and Union compares
        /// pairs by value; a non-numeric document user id throws FormatException. Example: document
        /// (5, "A") and directories (5, "A") and (5, "B") give the pairs 5/A and 5/B.
        /// </summary>
        private ScreenshotEnvironmentData[] GetAllScreenshotEnvironmentData(ScreenshotDocument[] screenshotDocuments,
            DeviceCaptureDirectory[] captureDirectories)
        {
            return screenshotDocuments.Select(document => new {UserId = (int?)int.Parse(document.UserId), document.StorageId})
                    .Union(captureDirectories.Select(directory => new {directory.UserId, directory.StorageId}))
                    .Distinct()
                    .Select(item => new ScreenshotEnvironmentData
                    {
                        UserId = item.UserId.ToString(),
                        StorageId = item.StorageId
                    })
                    .ToArray();
        }

        /// <summary>
        /// Each step is skipped when its id is null, and the folder is removed before the document.
        /// userId must parse as an integer whenever storageId is set.
        /// </summary>
        private async Task DeleteScreenshotsFolderAndDocumentAsync(string? userId, string? storageId, string? environmentId,
            CancellationToken cancellationToken)
        {
            if (storageId != null)
            {
                await _screenshotDeviceService.DeleteDeviceAsync(int.Parse(userId), storageId,
                    cancellationToken).ConfigureAwait(false);
            }

            if (environmentId != null)
            {
                await _screenshotsDatabase.DeleteAsync(userId, environmentId, cancellationToken).ConfigureAwait(false);
            }
        }
    }

    /// <summary>
    /// One row per user/storage pair; document fields are null when the pair has no document, and
    /// Dir is empty when it has no directory.
    /// </summary>
    public class ScreenshotsDiagnosticsViewModel
    {
        public string? DatabaseId { get; set; }
        public string? UserId { get; set; }
        public string? StorageId { get; set; }
        public string? Username { get; set; }
        public string? DeviceSystemName { get; set; }
        public string Dir { get; set; }
        public DateTimeOffset? ScreenshotTime { get; set; }
        public DateTime? UpdatedUtcTime { get; set; }
        public long Usage { get; set; }
    }
}
