using System.IO;
using System.Linq;
using Oblatix.CyveTor.Shared.Screenshots.Storage.Entities;

namespace Oblatix.CyveTor.Shared.Screenshots.Caching.StorageCache
{
    public class ScreenshotStorageCacheService
    {
        /// <summary>
        /// Bytes of all files in the device folder; 0 when the folder is gone.
        /// </summary>
        public long GetDeviceSize(DeviceCaptureDirectory device)
        {
            var directory = new DirectoryInfo(device.Directory);
            return directory.Exists ? directory.EnumerateFiles("*", SearchOption.AllDirectories).Sum(a => a.Length) : 0;
        }
    }
}
