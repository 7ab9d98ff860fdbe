namespace Oblatix.CyveTor.Shared.AppSettings
{
    /// <summary>
    /// Settings held in memory: a read-only source that never goes out of date.
    /// </summary>
    public class MemorySettingsSource
    {
        public DynamicSettings Settings { get; }

        public MemorySettingsSource(DynamicSettings settings)
        {
            Settings = settings;
        }
    }
}
