/*
 * Exposes only a user's username and display name. Create returns null for a null user, so callers
 * can pass a missing user straight through.
 */
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Resources.V3
{
    public class V3UserResource
    {
        public static V3UserResource Create(ServerUser user) =>
            user == null
                ? null
                : new V3UserResource
                {
                    Username = user.Username,
                    DisplayName = user.DisplayName
                };

        public string Username { get; set; }

        public string DisplayName { get; set; }
    }
}
