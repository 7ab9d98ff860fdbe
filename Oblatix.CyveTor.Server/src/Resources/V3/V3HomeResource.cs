/*
 * Produces the API entry-point resource: a fixed list of seven links, self plus one for each of
 * timelines, environments, screenshots, client state, tag combination list and client settings.
 */
using System.Collections.Generic;
using System.Linq;
using Oblatix.CyveTor.Server.Links;

namespace Oblatix.CyveTor.Server.Resources.V3
{
    public class V3HomeResource
    {
        public V3Link[] Links { get; set; }

        public static V3HomeResource Create(IUris uris) => new V3HomeResource
        {
            Links = EnumerateLinks(uris).ToArray()
        };

        /// <summary>
        /// Iterator that yields the links lazily in a fixed order. Create materializes it with
        /// ToArray, so the URI provider is called once per link when the resource is built.
        /// </summary>
        private static IEnumerable<V3Link> EnumerateLinks(IUris uris)
        {
            yield return V3Link.Create("self", uris.Home());
            yield return V3Link.Create("cyvetor/timelines", uris.Timelines());
            yield return V3Link.Create("cyvetor/environments", uris.Environments());
            yield return V3Link.Create("cyvetor/screenshots", uris.Screenshots());
            yield return V3Link.Create("cyvetor/clientState", uris.ClientState());
            yield return V3Link.Create("cyvetor/tagcombinationlist", uris.TagCombinationList());
            yield return V3Link.Create("cyvetor/clientsettings", uris.ClientSettings());
        }
    }
}
