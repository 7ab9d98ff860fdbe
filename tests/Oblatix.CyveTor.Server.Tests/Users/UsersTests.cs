/*
 * Integration tests for user handling in the running server. They send requests through the shared
 * ServerFixture client and read the results through services resolved from Startup.Container. The
 * constructor switches on the global setting that makes responses carry a CyveTor-Auth-Username
 * header, which the request-based tests read. Users get fresh random e-mail names so that tests
 * sharing the server and its database never meet each other's users. CreateActiveUserAsync reaches
 * an active user by creating it locked and then unlocking it with the same lock secret.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Oblatix.CyveTor.Server.Host;
using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Server.Security.ServerRoles;
using Oblatix.CyveTor.Server.Settings;
using Oblatix.CyveTor.Server.Users;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Teams;
using Oblatix.CyveTor.Shared.Users;
using Oblatix.CyveTor.Shared.Users.Caching;
using Xunit;

namespace Oblatix.CyveTor.Server.Tests.Users
{
    /// <summary>
    /// Every test class in this collection shares one ServerFixture, and xUnit does not run these
    /// classes in parallel with each other.
    /// </summary>
    [Collection(ServerCollection.Name)]
    public class UsersTests
    {
        /// <summary>
        /// Short alias so that service calls read "None" for the cancellation token.
        /// </summary>
        private static readonly CancellationToken None = CancellationToken.None;
        private readonly ServerFixture _server;
        private readonly IUserService _userService;
        private readonly IUserDatabase _userDatabase;

        public UsersTests(ServerFixture server)
        {
            _server = server;
            // xUnit builds a new instance for each test, so this setting is committed again before
            // every test, with the same value each time; the constructor cannot await, so the
            // async calls are blocked on.
            var settings = Startup.Container.Resolve<GlobalAppSettings>();
            using (var updater = settings.GetUpdaterForGlobalScopeAsync().GetAwaiter().GetResult())
            {
                updater.Set("diagnostics.returnUserInHttpResponse", true);
                updater.CommitAsync().GetAwaiter().GetResult();
            }
            _userService = Startup.Container.Resolve<IUserService>();
            _userDatabase = Startup.Container.Resolve<IUserDatabase>();
        }

        private static string NewName() => "u" + Guid.NewGuid().ToString("N").Substring(0, 8) + "@example.com";

        /// <summary>
        /// Sends a GET with one extra header; Headers.Add validates the header, so the value must
        /// be a legal header value.
        /// </summary>
        private Task<HttpResponseMessage> GetAsync(string path, string header, string value)
        {
            var request = new HttpRequestMessage(HttpMethod.Get, path);
            request.Headers.Add(header, value);
            return _server.Client.SendAsync(request);
        }

        /// <summary>
        /// A locked CyveTor user activated with password "p", the given token and cookie secret "c".
        /// </summary>
        private async Task<CyveTorUser> CreateActiveUserAsync(string token = "t")
        {
            var name = NewName();
            // The lock secret "L" given at creation must be given again for the unlock in the next
            // step to succeed.
            await _userService.CreateUserAsync(new CyveTorUser(name, lockSecret: "L"), None);
            var source = new CyveTorUser(name, password: "p", token: token, cookieSecret: "c", lockSecret: "L");
            await _userService.UnlockUserAsync(source, None);
            // The caller gets the plain-text values it passed in, not the stored user, so it has
            // no UserId; tests that need the stored record pass this object to GetAsync.
            return source;
        }

        [Fact]
        public async Task Test_user_header_creates_the_user_once_and_names_it_in_the_response()
        {
            var name = NewName();
            var first = await GetAsync("/api/none", "Test-User", name);
            var second = await GetAsync("/api/none", "Test-User", name);

            Assert.Equal(name, first.Headers.GetValues("CyveTor-Auth-Username").Single());
            Assert.Equal(name, second.Headers.GetValues("CyveTor-Auth-Username").Single());
            // Assert.Single proves that the two requests with the same Test-User name produced one
            // stored user, not two.
            Assert.Single(await _userDatabase.GetAsync(UserDatabaseQuery.AllNotMarkedAsDeleted.WithUserTypeAndKey("Test", name)));
            Assert.NotNull(Startup.Container.Resolve<UserCache>().GetByUserKey(name));
        }

        [Fact]
        public async Task Bearer_token_resolves_its_user()
        {
            // A GUID in the token means that a lookup by token can match only this user.
            var user = await CreateActiveUserAsync("token-" + Guid.NewGuid());

            var response = await GetAsync("/api/none", "Authorization", "Bearer " + user.Token);

            Assert.Equal(user.Username, response.Headers.GetValues("CyveTor-Auth-Username").Single());
        }

        [Fact]
        public async Task Wrong_bearer_token_gets_401_with_the_token_link()
        {
            var response = await GetAsync("/api/timelines", "Authorization", "Bearer wrong-" + Guid.NewGuid());

            Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
            Assert.Equal("Bearer", response.Headers.WwwAuthenticate.Single().Scheme);
            var body = await response.Content.ReadAsStringAsync();
            Assert.Contains("cyvetor/token", body);
            Assert.Contains("/token", body);

            // This repeats the request with an Accept header listing two media types, to check
            // that the token link also comes back then; TryAddWithoutValidation stores the
            // comma-separated list as one raw value.
            var request = new HttpRequestMessage(HttpMethod.Get, "/api/timelines");
            request.Headers.Add("Authorization", "Bearer wrong-" + Guid.NewGuid());
            request.Headers.TryAddWithoutValidation("Accept", "application/json, text/json");
            var twoTypes = await _server.Client.SendAsync(request);
            Assert.Equal(HttpStatusCode.Unauthorized, twoTypes.StatusCode);
            Assert.Contains("cyvetor/token", await twoTypes.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task Authorize_route_without_a_user_gets_401()
        {
            var response = await GetAsync("/ui-api/versionCheck", "X-Requested-With", "XMLHttpRequest");

            Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
            // The same route answers 200 once a Test-User is given, so the 401 above comes from
            // the missing user and not from the route.
            Assert.Equal(HttpStatusCode.OK, (await GetAsync("/ui-api/versionCheck", "Test-User", NewName())).StatusCode);
        }

        [Fact]
        public async Task Create_user_refuses_a_bad_email_and_stores_the_user_locked()
        {
            await Assert.ThrowsAsync<ArgumentException>(() => _userService.CreateUserAsync(new CyveTorUser("not an e-mail", lockSecret: "L"), None));

            var name = NewName();
            var user = await _userService.CreateUserAsync(new CyveTorUser(name, "Name", lockSecret: "L"), None);

            // The stored key is the lower-cased name.
            Assert.Equal(name.ToLowerInvariant(), user.UserKey);
            // The lock secret is kept as its ToSha256 value, not as plain text.
            Assert.Equal("L".ToSha256(), user.LockSecret);
            // For an unknown CyveTor user, GetOrCreateUserAsync throws instead of creating one,
            // unlike the Test-User header path.
            await Assert.ThrowsAsync<UserNotFoundException>(() => _userService.GetOrCreateUserAsync(new CyveTorUser(NewName()), None));
        }

        [Fact]
        public async Task Unlock_needs_the_lock_secret_and_lock_locks_again()
        {
            var name = NewName();
            await _userService.CreateUserAsync(new CyveTorUser(name, lockSecret: "L"), None);

            // A wrong lock secret yields null, not an exception, and leaves the user locked for
            // the next call.
            Assert.Null(await _userService.UnlockUserAsync(new CyveTorUser(name, password: "p", token: "t", cookieSecret: "c", lockSecret: "wrong"), None));
            var unlocked = await _userService.UnlockUserAsync(new CyveTorUser(name, password: "p", token: "t", cookieSecret: "c", lockSecret: "L"), None);
            // Unlocking clears the lock secret. The token is stored in a form that SecretProtector
            // can reverse, while the cookie secret is stored only as its hash.
            Assert.Null(unlocked.LockSecret);
            Assert.Equal("t", SecretProtector.Unprotect(unlocked.Token));
            Assert.Equal("c".ToSha256(), unlocked.CookieSecret);

            // Locking again stores the hash of the new lock secret "L2".
            var locked = await _userService.LockUserAsync(new CyveTorUser(name, lockSecret: "L2"), None);
            Assert.Equal("L2".ToSha256(), locked.LockSecret);
        }

        [Fact]
        public async Task Forget_reset_and_hard_reset_password()
        {
            var user = await CreateActiveUserAsync();
            // ForgetPasswordAsync takes the reset secret and its date from the user passed in.
            var forget = new CyveTorUser(user.Username, passwordResetSecret: "R") { PasswordResetDate = DateTime.Now };

            var forgotten = await _userService.ForgetPasswordAsync(forget, None);
            Assert.NotNull(forgotten.PasswordResetSecret);
            // A wrong reset secret yields null and leaves the pending reset in place, so the
            // correct secret still works below.
            Assert.Null(await _userService.ResetPasswordAsync(new CyveTorUser(user.Username, password: "p2", token: "t2", cookieSecret: "c2", passwordResetSecret: "wrong"), None));

            var reset = await _userService.ResetPasswordAsync(new CyveTorUser(user.Username, password: "p2", token: "t2", cookieSecret: "c2", passwordResetSecret: "R"), None);
            Assert.Null(reset.PasswordResetSecret);
            Assert.Equal("t2", SecretProtector.Unprotect(reset.Token));
            Assert.NotEqual(forgotten.Password, reset.Password);

            // The hard reset needs no reset secret; it replaces password, token and cookie secret
            // directly.
            var hard = await _userService.ResetPasswordHardAsync(new CyveTorUser(user.Username, password: "p3", token: "t3", cookieSecret: "c3"), None);
            Assert.Equal("c3".ToSha256(), hard.CookieSecret);
        }

        [Fact]
        public async Task Mail_error_is_kept_only_for_users_not_yet_active()
        {
            var name = NewName();
            var locked = await _userService.CreateUserAsync(new CyveTorUser(name, lockSecret: "L"), None);
            var active = await CreateActiveUserAsync();

            // The mail error is stored on a locked user, while the same call on an active user
            // throws InvalidOperationException.
            await _userService.SetMailErrorAsync(locked.UserId, "Activation", None);

            Assert.Equal("Activation", (await _userService.GetAsync(new CyveTorUser(name), None)).MailError);
            var activeUser = await _userService.GetAsync(active, None);
            await Assert.ThrowsAsync<InvalidOperationException>(() => _userService.SetMailErrorAsync(activeUser.UserId, "x", None));
        }

        [Fact]
        public async Task Deactivated_user_is_no_longer_found()
        {
            var user = await CreateActiveUserAsync();

            // DeactivateAsync is given the stored record from GetAsync. Afterwards the user is
            // marked as deleted and GetAsync no longer returns it.
            var deactivated = await _userService.DeactivateAsync(await _userService.GetAsync(user, None), None);

            Assert.True(deactivated.MarkedAsDeleted);
            Assert.Null(await _userService.GetAsync(user, None));
        }

        [Fact]
        public async Task References_of_deleted_users_are_removed()
        {
            var user = await _userService.GetAsync(await CreateActiveUserAsync(), None);
            var roles = Startup.Container.Resolve<ServerRoleDatabase>();
            // Role id 50 is fixed, so each run saves the same role again with only this run's user
            // in it.
            await roles.SaveAsync(new ServerRole { ServerRoleId = 50, Name = "Team leads", UserIds = new[] { user.UserId } }, None);
            var team = await Startup.Container.Resolve<TeamDatabase>().SaveAsync(Team.CreateNew("Team", new[] { new TeamMember(user.UserId, null) }), None);
            var settings = Startup.Container.Resolve<GlobalAppSettings>();
            using (var updater = await settings.GetUpdaterForGlobalScopeAsync())
            {
                updater.SetWorkTimeCustomWorkTime(new List<CustomWorkTimeSettings> { new CustomWorkTimeSettings { OwnerId = user.UserId } });
                await updater.CommitAsync();
            }
            // The user is referenced by a server role, a team and a custom work time. After
            // deactivation, the cleanup must drop the user row and all three references.
            await _userService.DeactivateAsync(user, None);

            await _userService.RemoveAllDeletedUserReferencesAsync(None);

            Assert.DoesNotContain(await _userDatabase.GetAllUsersAsync(None), a => a.UserId == user.UserId);
            Assert.Empty((await roles.GetAllAsync(None)).Single(a => a.ServerRoleId == 50).UserIds);
            Assert.Empty((await Startup.Container.Resolve<TeamDatabase>().GetAsync(team.TeamId, None)).Members);
            Assert.Empty(settings.GetSnapshotForGlobalScope().GetWorkTimeCustomWorkTime());
        }

        [Fact]
        public async Task Duplicate_windows_usernames_are_renamed()
        {
            // A GUID after the domain makes the name unique to this run, so the StartsWith filter
            // below picks up exactly these three users.
            var name = "DOMAIN\\" + Guid.NewGuid().ToString("N");
            for (var i = 0; i < 3; i++)
                await _userDatabase.SaveAsync(ServerUser.CreateNew("Windows", "S-1-5-" + Guid.NewGuid(), name, "", null, null, null, null, null, null), None);

            await _userService.RenameDuplicateUsernamesAsync(None);

            var names = (await _userDatabase.GetAllUsersAsync(None)).Where(a => a.Username.StartsWith(name)).Select(a => a.Username).OrderBy(a => a);
            // One user keeps the name and the others get "_old" and then "_old1"; with ordinal
            // sorting these come after the bare name in this order.
            Assert.Equal(new[] { name, name + "_old", name + "_old1" }, names);
        }

        [Fact]
        public async Task Expired_password_resets_are_removed()
        {
            var expired = await CreateActiveUserAsync();
            var recent = await CreateActiveUserAsync();
            // One reset is two days old and the other is new. Only the old one is cleared, so the
            // expiry age falls between these two.
            await _userService.ForgetPasswordAsync(new CyveTorUser(expired.Username, passwordResetSecret: "R") { PasswordResetDate = DateTime.Now.AddDays(-2) }, None);
            await _userService.ForgetPasswordAsync(new CyveTorUser(recent.Username, passwordResetSecret: "R") { PasswordResetDate = DateTime.Now }, None);

            await _userService.RemoveAllExpiredPasswordResetsAsync(None);

            Assert.Null((await _userService.GetAsync(expired, None)).PasswordResetSecret);
            Assert.NotNull((await _userService.GetAsync(recent, None)).PasswordResetSecret);
        }

        [Fact]
        public async Task Regular_role_may_not_edit_settings_and_administrator_may()
        {
            var regular = await _userService.GetAsync(await CreateActiveUserAsync(), None);
            var admin = await _userService.GetAsync(await CreateActiveUserAsync(), None);
            // The with expression copies ServerRole.Administrator so that only admin is in its
            // UserIds, and saves that copy.
            await Startup.Container.Resolve<ServerRoleDatabase>().SaveAsync(ServerRole.Administrator with { UserIds = new[] { admin.UserId } }, None);

            Assert.False(await IsAuthorizedAsync(regular, Operation.EditSettings));
            Assert.True(await IsAuthorizedAsync(admin, Operation.EditSettings));
        }

        /// <summary>
        /// Runs the check inside a new lifetime scope: the user is placed in that scope's
        /// RequestStore, and an IAuthorizer is resolved from the same scope. The scope is disposed
        /// when the method returns.
        /// </summary>
        private static async Task<bool> IsAuthorizedAsync(ServerUser user, Operation operation)
        {
            using var scope = Startup.Container.BeginLifetimeScope();
            scope.Resolve<RequestStore>().User = user;
            return await scope.Resolve<IAuthorizer>().IsAuthorizedAsync(operation, None);
        }
    }
}
