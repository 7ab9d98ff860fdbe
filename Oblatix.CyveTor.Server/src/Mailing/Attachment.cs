namespace Oblatix.CyveTor.Server.Mailing
{
    /// <summary>
    /// A file sent with a mail; an inline one is shown where the HTML names "cid:" + ContentId.
    /// </summary>
    public class Attachment
    {
        public string ContentId { get; set; }

        public string ContentType { get; set; }

        public string FileName { get; set; }

        public bool IsInline { get; set; }
    }
}
