/*
 * Stores users as documents and keeps the shared UserCache in step with them. Every read goes
 * through GetAllUsersAsync, which fetches all "User" documents and hands the full set to the
 * cache. GetAsync filters that set in memory, so the query's filter never reaches the database.
 * SaveAsync and DeleteAsync change one document and then empty the cache.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Shared.DocumentDb;
using Oblatix.CyveTor.Shared.Users.Caching;

namespace Oblatix.CyveTor.Shared.Users
{
    /// <summary>
    /// Users as "User" documents, numbered by the database. Every read refreshes the UserCache and
    /// every write clears it.
    /// </summary>
    public class UserDatabase : IUserDatabase
    {
        private readonly DocumentDatabase _documentDatabase;
        private readonly UserCache _userCache;

        /// <summary>
        /// The document mapping is registered on the shared DocumentDatabase here, so it must exist
        /// before any of this class's reads or writes.
        /// </summary>
        public UserDatabase(DocumentDatabase documentDatabase, UserCache userCache)
        {
            _documentDatabase = documentDatabase;
            _userCache = userCache;
            documentDatabase.Configure(new DocumentConfiguration<ServerUser>()
                .SetDocumentType("User")
                .SetId(a => a.UserId, false)
                .SetKey(a => a.UserKey, true));
        }

        public async Task<ServerUser[]> GetAsync(UserDatabaseQuery query, CancellationToken cancellationToken = default)
        {
            // Loads every user, and so refreshes the cache, even when the query matches a single
            // user.
            return (await GetAllUsersAsync(cancellationToken).ConfigureAwait(false)).Where(query.Matches).ToArray();
        }

        public async Task<ServerUser[]> GetAllUsersAsync(CancellationToken cancellationToken)
        {
            var users = await _documentDatabase.GetAsync<ServerUser>(DocumentQuery.All, cancellationToken).ConfigureAwait(false);
            // The cache is handed the complete list, never a filtered one.
            _userCache.Set(users);
            return users;
        }

        public async Task<ServerUser> SaveAsync(ServerUser user, CancellationToken cancellationToken)
        {
            // A UserId of 0 marks a user that was never stored: it is created and gets its number
            // from the database. Any other id updates the existing document.
            var saved = user.UserId == 0
                ? await _documentDatabase.CreateAsync(user, cancellationToken).ConfigureAwait(false)
                : await _documentDatabase.UpdateAsync(user, cancellationToken).ConfigureAwait(false);
            // The cache is cleared only after the write succeeds; if the write throws, the cache
            // keeps its old users.
            _userCache.Clear();
            return saved;
        }

        public async Task DeleteAsync(int userId, CancellationToken cancellationToken)
        {
            // Document ids are strings, so the number is formatted: user 7 is deleted as id "7".
            await _documentDatabase.DeleteAsync<ServerUser>(DocumentQuery.All.WithIds(userId.ToString()), cancellationToken).ConfigureAwait(false);
            _userCache.Clear();
        }
    }
}
