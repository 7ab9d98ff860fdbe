namespace Oblatix.CyveTor.Server.Settings
{
    /// <summary>
    /// A per-owner override of ExpectedWorkHoursSettings; a null part keeps the server's value.
    /// </summary>
    public class NullableExpectedWorkHoursSettings
    {
        public bool? Enabled { get; set; }

        public double? Hours { get; set; }
    }
}
