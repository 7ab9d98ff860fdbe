namespace Oblatix.CyveTor.Server.Resources.V3
{
    /// <summary>
    /// Tag combinations for the users or teams named in Users.
    /// </summary>
    public class V3UserTagCombinationList
    {
        public static V3UserTagCombinationList Create(UserTagCombinationListResource userTagCombinationList) =>
            new V3UserTagCombinationList { Users = userTagCombinationList.Users, TagCombinations = userTagCombinationList.TagCombinations };

        public string[] Users { get; set; }

        public string[] TagCombinations { get; set; }
    }
}
