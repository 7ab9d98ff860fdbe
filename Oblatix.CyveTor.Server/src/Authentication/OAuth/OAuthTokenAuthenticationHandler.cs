/*
 * Authenticates a request from its bearer token. The token's hash finds a cached user whose stored
 * protected token must match; otherwise every user not marked deleted is searched and a match is
 * cached under the hash. A found user who is not locked gets a principal with key and name claims.
 */
using System;
using System.Linq;
using System.Security.Claims;
using System.Text.Encodings.Web;
using System.Threading.Tasks;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.Users;
using Oblatix.CyveTor.Shared.Users.Caching;
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.Net.Http.Headers;

namespace Oblatix.CyveTor.Server.Authentication.OAuth
{
    /// <summary>
    /// "Authorization: Bearer token": the token must be the stored (protected) token of an active,
    /// unlocked user. The challenge is 401 with "WWW-Authenticate: Bearer".
    /// </summary>
    public class OAuthTokenAuthenticationHandler : AuthenticationHandler<AuthenticationSchemeOptions>
    {
        private readonly IUserDatabase _userDatabase;
        private readonly UserCache _userCache;

        public OAuthTokenAuthenticationHandler(IOptionsMonitor<AuthenticationSchemeOptions> options, ILoggerFactory logger, UrlEncoder encoder,
            IUserDatabase userDatabase, UserCache userCache) : base(options, logger, encoder)
        {
            _userDatabase = userDatabase;
            _userCache = userCache;
        }

        protected override async Task<AuthenticateResult> HandleAuthenticateAsync()
        {
            string authorization = Request.Headers[HeaderNames.Authorization];
            // A missing header or another scheme gives NoResult, so other handlers may still
            // authenticate; the prefix match ignores case.
            if (authorization == null || !authorization.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
                return AuthenticateResult.NoResult();

            var token = authorization.Substring("Bearer ".Length).Trim();
            var tokenHash = SecretHasher.Hash(token);
            // A cache hit counts only if the unprotected stored token equals the sent one, so a
            // stale entry falls through to the database.
            var user = _userCache.GetByUserKey(CredentialsCache.GetUserKey(tokenHash));
            if (user?.Token == null || SecretProtector.Unprotect(user.Token) != token)
            {
                // Unprotects the stored token of each user in turn; the first match wins, and the
                // request's abort token cancels the query.
                user = (await _userDatabase.GetAsync(UserDatabaseQuery.AllNotMarkedAsDeleted, Context.RequestAborted)).FirstOrDefault(a => a.Token != null && SecretProtector.Unprotect(a.Token) == token);
                if (user == null)
                    return AuthenticateResult.Fail("Invalid token.");
                // Caching under the hash lets the next request with this token skip the scan.
                CredentialsCache.Add(tokenHash, user);
            }

            // Checked for cached and freshly found users alike; any LockSecret that is not null
            // locks.
            if (user.LockSecret != null)
                return AuthenticateResult.Fail("The user is locked.");

            // UserKey becomes the identifier claim and Username the name claim, under this
            // scheme's name.
            var identity = new ClaimsIdentity(new[] { new Claim(ClaimTypes.NameIdentifier, user.UserKey), new Claim(ClaimTypes.Name, user.Username) }, Scheme.Name);
            return AuthenticateResult.Success(new AuthenticationTicket(new ClaimsPrincipal(identity), Scheme.Name));
        }

        protected override Task HandleChallengeAsync(AuthenticationProperties properties)
        {
            Response.StatusCode = 401;
            Response.Headers[HeaderNames.WWWAuthenticate] = "Bearer";
            return Task.CompletedTask;
        }
    }
}
