using System.Threading;
using System.Threading.Tasks;

namespace Oblatix.CyveTor.Shared.Users
{
    public interface IUserDatabase
    {
        Task<ServerUser[]> GetAsync(UserDatabaseQuery query, CancellationToken cancellationToken = default);

        /// <summary>
        /// Every user, those marked as deleted included.
        /// </summary>
        Task<ServerUser[]> GetAllUsersAsync(CancellationToken cancellationToken);

        /// <summary>
        /// Creates the user when its UserId is 0, else updates it; returns it as stored.
        /// </summary>
        Task<ServerUser> SaveAsync(ServerUser user, CancellationToken cancellationToken);

        Task DeleteAsync(int userId, CancellationToken cancellationToken);
    }
}
