namespace Oblatix.CyveTor.Shared.UserSettings.Dto.Common
{
    /// <summary>
    /// A tracked range of a day as "hh:mm" times.
    /// </summary>
    public class TrackingEnabledDto
    {
        public string From { get; }

        public string To { get; }

        public TrackingEnabledDto(string from, string to)
        {
            From = from;
            To = to;
        }
    }
}
