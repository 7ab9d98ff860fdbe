namespace Oblatix.CyveTor.Shared
{
    /// <summary>
    /// A service that keeps something in memory and can drop it so that the next read loads again.
    /// </summary>
    public interface ICacheThings
    {
        void ClearCache();
    }
}
