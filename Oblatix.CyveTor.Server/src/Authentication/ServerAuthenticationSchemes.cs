/*
 * Registers a policy scheme as the default that forwards each request to one of three schemes,
 * plus the bearer-token handler and a cookie scheme whose validation and redirects go to
 * CookieValidator.
 */
using Oblatix.CyveTor.Server.Authentication.CookieAuthentication;
using Oblatix.CyveTor.Server.Authentication.OAuth;
using Oblatix.CyveTor.Server.Handlers.Api;
using Oblatix.CyveTor.Shared.AppSettings;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Server.HttpSys;
using Microsoft.Extensions.DependencyInjection;

namespace Oblatix.CyveTor.Server.Authentication
{
    /// <summary>
    /// The program's sign-in: an OAuth bearer token (the clients' interface) or a cookie (the web
    /// site) for CyveTor users, HTTP.sys Windows sign-in otherwise. The default scheme picks one
    /// of them for each request.
    /// </summary>
    public static class ServerAuthenticationSchemes
    {
        public const string OAuth = "OAuth";

        public const string Cookies = "Cookies";

        private const string Default = "CyveTor";

        public static AuthenticationBuilder AddServerAuthentication(this IServiceCollection services)
        {
            // Default is the policy scheme, so authenticate, challenge and forbid calls all go
            // through SelectScheme.
            return services.AddAuthentication(Default)
                .AddPolicyScheme(Default, null, o => o.ForwardDefaultSelector = SelectScheme)
                .AddScheme<AuthenticationSchemeOptions, OAuthTokenAuthenticationHandler>(OAuth, null)
                .AddCookie(Cookies, o =>
                {
                    // The validator is resolved from the request's services on each event, so the
                    // cookie options hold no instance of it.
                    o.Events.OnValidatePrincipal = c => Validator(c.HttpContext).ValidateAsync(c);
                    o.Events.OnRedirectToLogin = c => Validator(c.HttpContext).RedirectToLoginAsync(c);
                    o.Events.OnRedirectToAccessDenied = c => Validator(c.HttpContext).RedirectToAccessDeniedAsync(c);
                });
        }

        private static string SelectScheme(HttpContext context)
        {
            // Read on each request; any value other than CyveTor selects the HTTP.sys scheme.
            if (context.RequestServices.GetRequiredService<IGlobalAppSettingsSnapshot>().AuthenticationType() != "CyveTor")
                return HttpSysDefaults.AuthenticationScheme;

            // API requests use bearer tokens and all other requests use cookies.
            return ApiHelper.IsApiRequest(context.Request) ? OAuth : Cookies;
        }

        private static CookieValidator Validator(HttpContext context) => context.RequestServices.GetRequiredService<CookieValidator>();
    }
}
