/*
 * One hypermedia link as a relation name and a target href; Create pairs the two strings as given.
 */
namespace Oblatix.CyveTor.Server.Resources.V3
{
    public class V3Link
    {
        public static V3Link Create(string rel, string href) => new V3Link
        {
            Rel = rel,
            Href = href
        };

        public string Rel { get; set; }

        public string Href { get; set; }
    }
}
