namespace Oblatix.CyveTor.Server.Settings
{
    /// <summary>
    /// The hours a day people are expected to work ("workTime.expectedWorkHours").
    /// </summary>
    public class ExpectedWorkHoursSettings
    {
        public bool Enabled { get; set; }

        public double Hours { get; set; }
    }
}
