namespace Oblatix.CyveTor.Shared.Display
{
    /// <summary>
    /// Clock format of times of day; Everything shows hours and minutes in full.
    /// </summary>
    public enum DisplayHourFormat
    {
        Hour12,
        Hour24,
        Everything
    }
}
