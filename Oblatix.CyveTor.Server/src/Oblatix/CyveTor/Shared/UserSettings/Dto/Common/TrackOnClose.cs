namespace Oblatix.CyveTor.Shared.UserSettings.Dto.Common
{
    /// <summary>
    /// Whether the client keeps tracking in the background after its window is closed.
    /// </summary>
    public enum TrackOnClose
    {
        Background,
        Stop
    }
}
