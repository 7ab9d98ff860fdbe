using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Versioning;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Users
{
    [SupportedOSPlatform("windows")]
    public class WindowsUser : IUserSource
    {
        private readonly Func<string, CancellationToken, Task<string>>? _getDisplayNameBySidAsync;

        public string UserType => "Windows";

        [SuppressMessage("ReSharper", "UnusedAutoPropertyAccessor.Global")]
        public string UserKey { get; } // Windows SID

        public string Username { get; } // Domain\username

        /// <param name="getDisplayNameBySidAsync">A function that returns display name for specific Windows SID. May
        /// return null.</param>
        public WindowsUser(string securityId, string username, Func<string, CancellationToken, Task<string>>? getDisplayNameBySidAsync = null)
        {
            UserKey = securityId;
            Username = username;
            _getDisplayNameBySidAsync = getDisplayNameBySidAsync;
        }

        /// <param name="getDisplayNameBySidAsync">A function that returns display name for specific Windows SID. May
        /// return null.</param>
        public static WindowsUser Create(WindowsIdentity windowsIdentity, Func<string, CancellationToken, Task<string>>? getDisplayNameBySidAsync = null)
        {
            if (windowsIdentity == null)
            {
                throw new ArgumentNullException(nameof(windowsIdentity));
            }

            // An identity without a User SID, such as the anonymous identity, is rejected, because
            // the SID becomes UserKey.
            if (windowsIdentity.User == null)
            {
                throw new ArgumentException("Cannot create anonymous windows user.", nameof(windowsIdentity));
            }

            return new WindowsUser(
                windowsIdentity.User.ToString(),
                windowsIdentity.Name,
                getDisplayNameBySidAsync);
        }

        /// <summary>
        /// Always returns a non-null UserDetails here or throws, even though the return type allows
        /// null.
        /// </summary>
        public async Task<UserDetails?> GetUserDetailsAsync(TimeSpan timeout, CancellationToken cancellationToken)
        {
            string? displayName = null;

            if (_getDisplayNameBySidAsync != null)
            {
                using CancellationTokenSource timeoutCancellation = new CancellationTokenSource(timeout);
                using CancellationTokenSource linkedCancellation = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, timeoutCancellation.Token);

                // If the lookup returns null, or no lookup was supplied, the details carry a null
                // display name.
                displayName = await _getDisplayNameBySidAsync(UserKey, linkedCancellation.Token).ConfigureAwait(false);
            }

            return new UserDetails(this, displayName);
        }
    }
}
