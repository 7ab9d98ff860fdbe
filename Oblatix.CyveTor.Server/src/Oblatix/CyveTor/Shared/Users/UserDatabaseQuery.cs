/*
 * Describes which users a GetAsync call returns, as an in-memory predicate that starts from the
 * deleted or not-deleted set. Each With method wraps the current filter in a new query and leaves
 * the original unchanged, so the shared static queries can be narrowed safely.
 */
using System;
using System.Linq;

namespace Oblatix.CyveTor.Shared.Users
{
    /// <summary>
    /// Which users IUserDatabase.GetAsync returns.
    /// </summary>
    public class UserDatabaseQuery
    {
        public static readonly UserDatabaseQuery AllNotMarkedAsDeleted = new UserDatabaseQuery(a => !a.MarkedAsDeleted);

        public static readonly UserDatabaseQuery AllMarkedAsDeleted = new UserDatabaseQuery(a => a.MarkedAsDeleted);

        private readonly Func<ServerUser, bool> _filter;

        private UserDatabaseQuery(Func<ServerUser, bool> filter)
        {
            _filter = filter;
        }

        /// <summary>
        /// Matching is exact and case-sensitive on both values.
        /// </summary>
        public UserDatabaseQuery WithUserTypeAndKey(string userType, string userKey) =>
            new UserDatabaseQuery(a => _filter(a) && a.UserType == userType && a.UserKey == userKey);

        /// <summary>
        /// Example: AllNotMarkedAsDeleted.WithUserIds(3, 5) matches users 3 and 5 only if they are
        /// not marked as deleted; calling it with no ids matches no user.
        /// </summary>
        public UserDatabaseQuery WithUserIds(params int[] userIds) =>
            new UserDatabaseQuery(a => _filter(a) && userIds.Contains(a.UserId));

        public bool Matches(ServerUser user) => _filter(user);
    }
}
