namespace Oblatix.CyveTor.Server.Resources
{
    /// <summary>
    /// A tag combination list: those for everyone, and those for named users or teams.
    /// </summary>
    public class TagCombinationListResource
    {
        public string[] TagCombinations { get; set; }

        public UserTagCombinationListResource[] UserTagCombinationLists { get; set; }
    }
}
