/*
 * Plugs SpaFileProvider in as the SPA default page's file provider, so index.html is served with
 * the request's path base in its base href.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.SpaServices;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Primitives;
using Microsoft.AspNetCore.Http;

namespace Oblatix.CyveTor.Server.SpaFileServing
{
    public static class SpaFileServingConfigurationExtensions
    {
        public static SpaOptions ConfigureSpaFileServing(this SpaOptions options, IHttpContextAccessor httpContextAccessor, string root)
        {
            // Replaces any DefaultPageStaticFileOptions already set, and returns the same options
            // object for chaining.
            options.DefaultPageStaticFileOptions = new StaticFileOptions
            {
                FileProvider = new SpaFileProvider(root, httpContextAccessor)
            };
            return options;
        }
    }
}
