using Oblatix.CyveTor.Server.Host;
using Oblatix.CyveTor.Shared.AppSettings;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;

namespace Oblatix.CyveTor.Server.Security
{
    /// <summary>
    /// [Authorize] needs a user that UserMiddleware found for the request; "IsNotCloud" also needs
    /// a server that is not multitenant.
    /// </summary>
    public static class AuthorizationPolicies
    {
        public const string IsNotCloud = "IsNotCloud";

        public static IServiceCollection AddServerAuthorization(this IServiceCollection services)
        {
            return services.AddAuthorization(o =>
            {
                o.DefaultPolicy = new AuthorizationPolicyBuilder().RequireAssertion(c => GetService<RequestStore>(c)?.User != null).Build();
                o.AddPolicy(IsNotCloud, p => p.Combine(o.DefaultPolicy)
                    .RequireAssertion(c => GetService<IGlobalAppSettingsSnapshot>(c)?.Get<bool>("multitenancy.enabled") == false));
            });
        }

        /// <summary>
        /// A controller's own AuthorizeAsync(User, policy) passes no resource; the request is then
        /// the current one.
        /// </summary>
        private static T GetService<T>(AuthorizationHandlerContext context) =>
            (context.Resource as HttpContext ?? new HttpContextAccessor().HttpContext) is HttpContext httpContext ? httpContext.RequestServices.GetService<T>() : default;
    }
}
