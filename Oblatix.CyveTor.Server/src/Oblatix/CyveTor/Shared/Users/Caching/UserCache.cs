using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Oblatix.CyveTor.Shared.Users.Caching
{
    /// <summary>
    /// The users not marked as deleted, by user key, as the user database last read them; read
    /// again after a write.
    /// </summary>
    public class UserCache
    {
        private readonly Lazy<IUserDatabase> _userDatabase;
        private volatile Dictionary<string, ServerUser> _users;

        public UserCache(Lazy<IUserDatabase> userDatabase)
        {
            _userDatabase = userDatabase;
        }

        public ServerUser GetByUserKey(string userKey)
        {
            if (_users == null)
                _userDatabase.Value.GetAllUsersAsync(CancellationToken.None).GetAwaiter().GetResult();

            return userKey != null && _users.TryGetValue(userKey, out var user) ? user : null;
        }

        internal void Set(ServerUser[] users)
        {
            _users = users.Where(a => !a.MarkedAsDeleted && a.UserKey != null).GroupBy(a => a.UserKey).ToDictionary(a => a.Key, a => a.First());
        }

        internal void Clear() => _users = null;
    }
}
