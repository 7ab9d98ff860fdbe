namespace Oblatix.CyveTor.Server.Tools
{
    /// <summary>
    /// A user and a count of days, e.g. the days they arrived late.
    /// </summary>
    public class UserNoOfDays
    {
        public string Name { get; set; }

        public int NoOfDays { get; set; }
    }
}
