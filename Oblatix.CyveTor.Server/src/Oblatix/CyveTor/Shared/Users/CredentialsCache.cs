using System.Collections.Concurrent;
using System.Linq;

namespace Oblatix.CyveTor.Shared.Users
{
    /// <summary>
    /// Hashed credentials already matched to a user, so that a repeated token needs no search of
    /// all users; still checked against the user's current value on use.
    /// </summary>
    public static class CredentialsCache
    {
        private static readonly ConcurrentDictionary<string, (int UserId, string UserKey)> Credentials = new ConcurrentDictionary<string, (int, string)>();

        public static void Add(string credentialHash, ServerUser user) => Credentials[credentialHash] = (user.UserId, user.UserKey);

        public static string GetUserKey(string credentialHash) => Credentials.TryGetValue(credentialHash, out var entry) ? entry.UserKey : null;

        public static void DeleteAll(int userId)
        {
            foreach (var entry in Credentials.Where(a => a.Value.UserId == userId))
                Credentials.TryRemove(entry.Key, out _);
        }
    }
}
