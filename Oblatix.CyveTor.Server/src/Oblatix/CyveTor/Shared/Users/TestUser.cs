using System;
using System.Threading;
using System.Threading.Tasks;

namespace Oblatix.CyveTor.Shared.Users
{
    /// <summary>
    /// The caller that a Test-User request header names in test mode.
    /// </summary>
    public class TestUser : IUserSource
    {
        public string UserType => "Test";

        public string UserKey { get; }

        public string Username { get; }

        private TestUser(string username)
        {
            UserKey = username;
            Username = username;
        }

        /// <summary>
        /// Null when the header is missing or empty.
        /// </summary>
        public static TestUser CreateFromWebRequestHeaderValue(string headerValue)
        {
            return string.IsNullOrWhiteSpace(headerValue) ? null : new TestUser(headerValue.Trim());
        }

        public Task<UserDetails?> GetUserDetailsAsync(TimeSpan timeout, CancellationToken cancellationToken)
        {
            return Task.FromResult(new UserDetails(this, Username));
        }
    }
}
