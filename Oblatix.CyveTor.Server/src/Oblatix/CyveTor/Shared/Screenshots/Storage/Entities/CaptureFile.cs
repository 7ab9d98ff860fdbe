using System;

namespace Oblatix.CyveTor.Shared.Screenshots.Storage.Entities
{
    /// <summary>
    /// One screenshot of a device: {day}/{CaptureFileName}{FileExtension} in the device folder,
    /// with its thumbnail beside it.
    /// </summary>
    public class CaptureFile
    {
        public DeviceCaptureDirectory Key { get; set; }

        /// <summary>
        /// The day whose folder holds the file.
        /// </summary>
        public DateTime CaptureDirectory { get; set; }

        public DateTime CaptureTime { get; set; }

        public string CaptureFileName { get; set; }

        public string ThumbnailFileName { get; set; }

        public string FileExtension { get; set; }
    }
}
