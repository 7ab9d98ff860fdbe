namespace Oblatix.CyveTor.Shared.UserSettings.Dto.Common
{
    /// <summary>
    /// When the client locks after its window is closed.
    /// </summary>
    public enum LockOnClose
    {
        Never,
        Immediately,
        TwoSeconds
    }
}
