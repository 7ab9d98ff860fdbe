/*
 * Fixed English display texts for the security operations.
 */
namespace Oblatix.CyveTor.Server.Security
{
    /// <summary>
    /// Labels that PrimaryResource attributes name.
    /// </summary>
    public static class SecurityLabels
    {
        /// <summary>
        /// Each label is a static property that returns a constant string.
        /// </summary>
        public static string Operation_ViewTimelines => "View timelines";

        public static string Operation_EditServerRoles => "Edit server roles";

        public static string Operation_EditTeams => "Edit teams";

        public static string Operation_EditTimelines => "Edit timelines";

        public static string Operation_EditTagCombinationLists => "Edit tag lists";

        public static string Operation_CreateSetup => "Create setup";

        public static string Operation_EditSettings => "Edit settings";

        public static string Operation_EditServerFolders => "Edit server folders";
    }
}
