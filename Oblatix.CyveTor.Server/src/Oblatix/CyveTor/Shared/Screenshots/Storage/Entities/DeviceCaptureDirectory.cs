namespace Oblatix.CyveTor.Shared.Screenshots.Storage.Entities
{
    /// <summary>
    /// One device's capture folder, Screenshots/{userId}/{storageId} under the data folder.
    /// UserId is null when the user folder's name is not a number.
    /// </summary>
    public class DeviceCaptureDirectory
    {
        public int? UserId { get; set; }

        public string StorageId { get; set; }

        public string Directory { get; set; }
    }
}
