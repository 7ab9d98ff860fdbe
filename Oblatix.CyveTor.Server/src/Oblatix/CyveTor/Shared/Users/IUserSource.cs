using System;
using System.Threading;
using System.Threading.Tasks;

namespace Oblatix.CyveTor.Shared.Users
{
    /// <summary>
    /// Who a caller is as its sign-in tells it: a user type ("CyveTor", "Windows", "Test") and a
    /// key unique within the type.
    /// </summary>
    public interface IUserSource
    {
        string UserType { get; }

        string UserKey { get; }

        string Username { get; }

        Task<UserDetails?> GetUserDetailsAsync(TimeSpan timeout, CancellationToken cancellationToken);
    }
}
