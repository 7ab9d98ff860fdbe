/*
 * Builds the tag combination list resource in two ways. Create wraps a plain string array.
 * CreateV3TagCombinationListResource converts a TagCombinationListResource, copying its
 * combinations and mapping each user list through V3UserTagCombinationList.Create. Both attach the
 * same single self link from CreateLinks.
 */
using System.Collections.Generic;
using System.Linq;
using Oblatix.CyveTor.Server.Links;

namespace Oblatix.CyveTor.Server.Resources.V3
{
    public class V3TagCombinationListResource
    {
        /// <summary>
        /// A null list becomes an empty array. UserTagCombinationLists is left null on this path.
        /// </summary>
        public static V3TagCombinationListResource Create(IUris uris, string[] tagCombinationList) =>
            new V3TagCombinationListResource
            {
                TagCombinations = tagCombinationList ?? new string[0],
                Links = CreateLinks(uris).ToArray()
            };

        private static IEnumerable<V3Link> CreateLinks(IUris uris)
        {
            yield return V3Link.Create("self", uris.TagCombinationList());
        }

        /// <summary>
        /// Unlike Create, this copies TagCombinations as is, so a null source array stays null
        /// here. UserTagCombinationLists stays null when the source has none; otherwise it keeps
        /// the source's length and order, element by element.
        /// </summary>
        public static V3TagCombinationListResource CreateV3TagCombinationListResource(
            TagCombinationListResource tagCombinationListResource,
            IUris uris)
        {
            V3UserTagCombinationList[] v3UserTagCombinationLists = null;
            if (tagCombinationListResource.UserTagCombinationLists != null)
            {
                v3UserTagCombinationLists =
                    new V3UserTagCombinationList[tagCombinationListResource.UserTagCombinationLists.Length];
                for (var i = 0; i < tagCombinationListResource.UserTagCombinationLists.Length; i++)
                {
                    v3UserTagCombinationLists[i] =
                        V3UserTagCombinationList.Create(tagCombinationListResource.UserTagCombinationLists[i]);
                }
            }

            return new V3TagCombinationListResource
            {
                TagCombinations = tagCombinationListResource.TagCombinations,
                UserTagCombinationLists = v3UserTagCombinationLists,
                Links = CreateLinks(uris).ToArray()
            };
        }

        public string[] TagCombinations { get; set; }

        public V3UserTagCombinationList[] UserTagCombinationLists { get; set; }

        public V3Link[] Links { get; set; }
    }
}
