namespace Oblatix.CyveTor.Server.Resources
{
    /// <summary>
    /// Tag combinations for the users or teams named in Users.
    /// </summary>
    public class UserTagCombinationListResource
    {
        public string[] Users { get; set; }

        public string[] TagCombinations { get; set; }
    }
}
