/*
 * Maps user ids and storage ids to folders under the data directory's Screenshots folder, and
 * lists or deletes those folders. The root is worked out from the current settings snapshot on
 * each access, so a changed data directory takes effect on the next call. Listing reads the user
 * folders and then each one's subfolders as devices. Nothing here creates a folder.
 */
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Screenshots.Storage.Entities;

namespace Oblatix.CyveTor.Shared.Screenshots.Storage
{
    /// <summary>
    /// The device capture folders under {paths.dataDir}/Screenshots, one folder a user and in it
    /// one a storage id.
    /// </summary>
    public class ScreenshotDeviceService
    {
        private readonly GlobalAppSettings _globalAppSettings;

        public ScreenshotDeviceService(GlobalAppSettings globalAppSettings)
        {
            _globalAppSettings = globalAppSettings;
        }

        public string RootDirectory => Path.Combine(_globalAppSettings.GetSnapshot().GetDataDir(), "Screenshots");

        public string GetUserDirectory(int userId) => Path.Combine(RootDirectory, userId.ToString());

        public DeviceCaptureDirectory GetDevice(int userId, string storageId)
        {
            // Only builds the path; the folder may not exist.
            return new DeviceCaptureDirectory { UserId = userId, StorageId = storageId, Directory = Path.Combine(GetUserDirectory(userId), storageId) };
        }

        public Task<DeviceCaptureDirectory[]> GetDevicesAsync(CancellationToken cancellationToken)
        {
            return Task.FromResult(GetDevices(Directory.Exists(RootDirectory) ? Directory.GetDirectories(RootDirectory) : new string[0]));
        }

        public Task<DeviceCaptureDirectory[]> GetDevicesAsync(int?[] userIds, CancellationToken cancellationToken)
        {
            // Ids whose folders do not exist are left out; the rest are listed like the full scan.
            return Task.FromResult(GetDevices(userIds.Select(a => Path.Combine(RootDirectory, a.ToString())).Where(Directory.Exists).ToArray()));
        }

        public Task DeleteDeviceAsync(int userId, string storageId, CancellationToken cancellationToken)
        {
            var directory = GetDevice(userId, storageId).Directory;
            if (Directory.Exists(directory))
            {
                // The recursive delete removes the device's day folders and files. The user folder
                // stays, even when it is now empty.
                Directory.Delete(directory, true);
            }
            return Task.CompletedTask;
        }

        private static DeviceCaptureDirectory[] GetDevices(string[] userDirectories)
        {
            return userDirectories
                .SelectMany(userDirectory => Directory.GetDirectories(userDirectory).Select(a => new DeviceCaptureDirectory
                {
                    UserId = int.TryParse(Path.GetFileName(userDirectory), out var userId) ? userId : null,
                    StorageId = Path.GetFileName(a),
                    Directory = a
                }))
                .ToArray();
        }
    }
}
