namespace Oblatix.CyveTor.Shared.Reporting
{
    /// <summary>
    /// What a report groups by; each reads the timelines of its schemas.
    /// </summary>
    public static class ReportGroupType
    {
        public const int ComputerUsage = 0;
        public const int Application = 1;
        public const int Category = 2;
        public const int Website = 3;
        public const int Tag = 4;
        public const int TopTag = 5;
    }
}
