using System;
using System.Globalization;
using System.IO;
using Oblatix.CyveTor.Shared.Screenshots.Storage.Entities;

namespace Oblatix.CyveTor.Shared.Screenshots.Storage.Helpers
{
    /// <summary>
    /// Day folders are named yyyy-MM-dd and capture files HHmmssfff (the capture time of day),
    /// thumbnails HHmmssfff_thumb.
    /// </summary>
    public static class CaptureDirectoryHelper
    {
        public const string DateFormat = "yyyy-MM-dd";
        public const string TimeFormat = "HHmmssfff";
        public const string ThumbnailSuffix = "_thumb";

        public static string GetFormattedDate(DateTime captureDirectory)
        {
            return captureDirectory.ToString(DateFormat, CultureInfo.InvariantCulture);
        }

        public static string GetPath(CaptureFile file, string fileName)
        {
            return Path.Combine(file.Key.Directory, GetFormattedDate(file.CaptureDirectory), fileName + file.FileExtension);
        }
    }
}
