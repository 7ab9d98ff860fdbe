namespace Oblatix.CyveTor.Shared.AppSettings
{
    /// <summary>
    /// The settings as they were when the snapshot was taken: defaults, then the stored scopes,
    /// then the read-only sources.
    /// </summary>
    public interface IGlobalAppSettingsSnapshot
    {
        T Get<T>(string key);
    }
}
