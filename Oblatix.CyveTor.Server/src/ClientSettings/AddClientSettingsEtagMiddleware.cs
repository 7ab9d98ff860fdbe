/*
 * Stamps API responses with the ETag of the currently cached client settings, then passes the
 * request on down the pipeline. The cache is the single instance that ClientSettingsModule
 * registers.
 */
using System;
using System.Threading.Tasks;
using Autofac;
using Oblatix.CyveTor.Shared;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;

namespace Oblatix.CyveTor.Server.ClientSettings;

/// <summary>
/// Middleware that adds ETag header to client settings API responses.
/// https://tools.ietf.org/html/rfc7232#section-2.3
/// </summary>
public class AddClientSettingsEtagMiddleware
{
    private readonly RequestDelegate _next;
    private readonly Settings.ClientSettingsCache _clientSettingsCache;

    public AddClientSettingsEtagMiddleware(RequestDelegate next, Settings.ClientSettingsCache clientSettingsCache)
    {
        _next = next;
        _clientSettingsCache = clientSettingsCache;
    }

    public async Task Invoke(HttpContext context)
    {
        // Matches only when the Accept header equals this exact media type; any other request
        // passes through with no header added.
        if (context.Request.Headers["Accept"].Equals("application/vnd.cyvetor.v3+json"))  // API requests only - v3+
        {
            context.Response.Headers["CyveTor-Env-ClientSettings-ETag"] = _clientSettingsCache.CachedSettings?.Etag;
        }
        
        await _next.Invoke(context);
    }
}
