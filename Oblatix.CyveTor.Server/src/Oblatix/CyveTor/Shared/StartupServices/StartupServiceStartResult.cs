namespace Oblatix.CyveTor.Shared.StartupServices
{
    /// <summary>
    /// Started: the service keeps running until stopped. Ready: its work was done at start.
    /// </summary>
    public enum StartupServiceStartResult
    {
        Started,
        Ready
    }
}
