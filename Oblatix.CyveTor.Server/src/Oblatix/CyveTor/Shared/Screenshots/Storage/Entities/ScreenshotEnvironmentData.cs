namespace Oblatix.CyveTor.Shared.Screenshots.Storage.Entities
{
    /// <summary>
    /// A user and storage pair, as found in the screenshot documents or the capture folders.
    /// </summary>
    public class ScreenshotEnvironmentData
    {
        public string UserId { get; set; }

        public string StorageId { get; set; }
    }
}
