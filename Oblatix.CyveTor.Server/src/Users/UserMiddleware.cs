/*
 * ASP.NET Core middleware that works out who made each request, stores that server user in the
 * per-request RequestStore, then calls the next middleware. In test mode the caller comes from the
 * Test-User header. Otherwise it comes from OAuth token or cookie authentication when the
 * authentication type is "CyveTor", or from an authenticated Windows identity for any other type.
 * A user key found in UserCache skips the user service; otherwise the service gets or creates the
 * user and, after a creation, renames duplicate usernames. A settings subscription keeps a flag
 * that decides whether the username is echoed in a response header.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Claims;
using System.Security.Principal;
using System.Threading.Tasks;
using Oblatix.CyveTor.Server.Authentication;
using Oblatix.CyveTor.Server.Handlers.Api;
using Oblatix.CyveTor.Server.Host;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.AppSettings.StartupArguments;
using Oblatix.CyveTor.Shared.Users;
using Oblatix.CyveTor.Shared.Users.Caching;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Http;
using Microsoft.Net.Http.Headers;

namespace Oblatix.CyveTor.Server.Users
{
    public class UserMiddleware
    {
        private readonly RequestDelegate _next;
        private readonly ServerStartupArguments _startupArguments;
        private readonly IGlobalAppSettingsSnapshot _appSettingsSnapshot;
        /// <summary>
        /// Written by the settings callback and read on every request, so a settings change takes
        /// effect without rebuilding the middleware.
        /// </summary>
        private bool _returnUserInResponse;

        public UserMiddleware(
            RequestDelegate next,
            ServerStartupArguments startupArguments,
            IGlobalAppSettingsSnapshot appSettingsSnapshot,
            GlobalAppSettings appSettings)
        {
            _next = next;
            _startupArguments = startupArguments;
            _appSettingsSnapshot = appSettingsSnapshot;
            // Applying the current global snapshot right after subscribing sets the flag before
            // the first request; subscribing alone would leave it false until the next settings
            // change.
            appSettings.Subscribe(OnAppSettingsChanged);
            OnAppSettingsChanged(appSettings.GetSnapshotForGlobalScope());
        }

        /// <summary>
        /// The extra parameters are resolved for each request by ASP.NET Core middleware
        /// activation, unlike the constructor's, which are resolved once for the middleware.
        /// </summary>
        public async Task Invoke(
            HttpContext context,
            RequestStore requestStore,
            IWindowsUserFinder windowsUserFinder,
            IUserService userService,
            UserCache userCache)
        {
            // User resolution finishes before _next runs, so later middleware can read
            // requestStore.User; an exception here stops the pipeline for this request.
            await GetOrCreateUser(context, requestStore, windowsUserFinder, userService, userCache);
            await _next(context);
        }

        private async Task GetOrCreateUser(
            HttpContext context,
            RequestStore requestStore,
            IWindowsUserFinder windowsUserFinder,
            IUserService userService,
            UserCache userCache)
        {
            IUserSource user = null;
            // The test header takes precedence; if it yields no user, normal authentication below
            // still runs.
            if (_startupArguments.TestMode)
                user = TestUser.CreateFromWebRequestHeaderValue(context.Request.Headers["Test-User"]);

            if (user == null)
            {
                var authenticationType = _appSettingsSnapshot.AuthenticationType();
                if (authenticationType == "CyveTor")
                {
                    var identity = await GetOAuthUserIdentityAsync(context, 
                            ServerAuthenticationSchemes.OAuth, ServerAuthenticationSchemes.Cookies);
                    if (identity != null)
                        user = CyveTorUser.Create(identity);
                }
                else
                {
                    // Every authentication type other than "CyveTor" relies on Windows
                    // identities. On other platforms, every request throws here.
                    if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                        throw new InvalidOperationException($"Authentication type '{authenticationType}' is supported only on Windows");

                    if (context.User.Identity is WindowsIdentity windowsIdentity 
                        && windowsIdentity.IsAuthenticated)
                    {
                        user = WindowsUser.Create(windowsIdentity, windowsUserFinder.GetDisplayNameAsync);
                    }
                }
            }

            // When no user was found, requestStore.User is not assigned and the request continues
            // anonymously.
            if (user != null)
            {
                requestStore.User = userCache.GetByUserKey(user.UserKey);
                if (requestStore.User == null)
                {
                    var result = await userService.GetOrCreateUserAsync(user, context.RequestAborted);
                    requestStore.User = result.ServerUser;
                    // The duplicate-username pass runs only when a new user record was created,
                    // not when an existing user was found.
                    if (!result.ExistingUserFound)
                    {
                        await userService.RenameDuplicateUsernamesAsync(context.RequestAborted);
                    }
                }

                // ASP.NET Core rejects header changes once the response has started, so the
                // diagnostic header is added only before that point.
                if (_returnUserInResponse && !context.Response.HasStarted)
                {
                    context.Response.Headers.Add("CyveTor-Auth-Username", requestStore.User.Username);
                }
            }
        }


        private async Task<ClaimsIdentity> GetOAuthUserIdentityAsync(
            HttpContext context, string tokenScheme, string cookieScheme)
        {
            AuthenticateResult result;

            // API requests try the token scheme first and fall back to cookies only if no
            // principal came back and a Cookie header is present; other requests use cookies
            // alone.
            if (ApiHelper.IsApiRequest(context.Request))
            {
                result = await context.AuthenticateAsync(tokenScheme);

                if (result.Principal == null && context.Request.Headers.ContainsKey(HeaderNames.Cookie))
                {
                    // try cookie in case token is not valid
                    result = await context.AuthenticateAsync(cookieScheme);
                }
            }
            else
            {
                result = await context.AuthenticateAsync(cookieScheme);
            }

            // A principal that exists but is not authenticated raises an exception, while no
            // principal at all returns null and leaves the request anonymous.
            if (result.Principal != null && result.Principal?.Identity?.IsAuthenticated != true)
                throw new UnauthorizedAccessException(); // throw exception if invalid cookie or token

            return result.Principal?.Identity as ClaimsIdentity;
        }

        private void OnAppSettingsChanged(IGlobalAppSettingsSnapshot appSettingsSnapshot)
        {
            // Read from the global settings scope; true adds the CyveTor-Auth-Username header to
            // responses.
            _returnUserInResponse = appSettingsSnapshot.Get<bool>(
                "diagnostics.returnUserInHttpResponse");
        }
    }
}
