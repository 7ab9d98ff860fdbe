namespace Oblatix.CyveTor.Shared.Users
{
    public class GetOrCreateUserResult
    {
        public ServerUser ServerUser { get; }

        /// <summary>
        /// False when the user was created by this call.
        /// </summary>
        public bool ExistingUserFound { get; }

        public GetOrCreateUserResult(ServerUser serverUser, bool existingUserFound)
        {
            ServerUser = serverUser;
            ExistingUserFound = existingUserFound;
        }
    }
}
