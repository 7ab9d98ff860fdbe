using System;
using System.Net.Mail;
using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;

namespace Oblatix.CyveTor.Shared.Users
{
    /// <summary>
    /// A user of the program's own sign-in: the username is an e-mail address, its lower case is
    /// the key. The secrets are the plain values a caller gives; the server stores them hashed or
    /// protected.
    /// </summary>
    public class CyveTorUser : IUserSource
    {
        public string UserType => "CyveTor";

        public string UserKey => Username?.ToLowerInvariant();

        public string Username { get; }

        public string DisplayName { get; }

        public string Password { get; }

        public string Token { get; }

        public string CookieSecret { get; }

        public string LockSecret { get; }

        public string PasswordResetSecret { get; }

        public DateTime? PasswordResetDate { get; set; }

        public CyveTorUser(string username, string displayName = null, string password = null, string token = null,
            string cookieSecret = null, string lockSecret = null, string passwordResetSecret = null)
        {
            Username = username;
            DisplayName = displayName;
            Password = password;
            Token = token;
            CookieSecret = cookieSecret;
            LockSecret = lockSecret;
            PasswordResetSecret = passwordResetSecret;
        }

        /// <summary>
        /// The user that a signed-in identity (token or cookie) names.
        /// </summary>
        public static CyveTorUser Create(ClaimsIdentity identity)
        {
            return new CyveTorUser(identity.Name ?? identity.FindFirst(ClaimTypes.NameIdentifier)?.Value);
        }

        public bool ValidateEmail()
        {
            return MailAddress.TryCreate(Username, out var address) && address.Address == Username;
        }

        public Task<UserDetails?> GetUserDetailsAsync(TimeSpan timeout, CancellationToken cancellationToken)
        {
            return Task.FromResult(new UserDetails(this, DisplayName));
        }
    }
}
