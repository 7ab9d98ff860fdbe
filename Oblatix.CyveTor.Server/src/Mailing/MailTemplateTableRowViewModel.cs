namespace Oblatix.CyveTor.Server.Mailing
{
    /// <summary>
    /// One figure for the current and the previous period with the change between them.
    /// </summary>
    public class MailTemplateTableRowViewModel
    {
        public string Title { get; set; }

        public string Subtitle { get; set; }

        public string Current { get; set; }

        public string[] CurrentSubInfo { get; set; }

        public string CurrentUrl { get; set; }

        public string Previous { get; set; }

        public string[] PreviousSubInfo { get; set; }

        public string PreviousUrl { get; set; }

        public string Trend { get; set; }

        public bool TrendOk { get; set; }

        public int Order { get; set; }

        public bool AlignVertical { get; set; }
    }
}
