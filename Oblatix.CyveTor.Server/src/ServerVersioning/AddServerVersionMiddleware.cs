/*
 * Adds headers to every response passing through and then hands the request on to the next
 * delegate. Two environment headers are built once by GetHeaders and reused across requests until
 * SystemInfo.Current compares unequal to the one they were built from. Two version headers are
 * added only for API version 2 requests. They are written from an OnStarting callback, once later
 * middleware has set the request's API version.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Oblatix.CyveTor.Server.Web;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.SystemInformation;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Primitives;

namespace Oblatix.CyveTor.Server.ServerVersioning;

public class AddServerVersionMiddleware
{
    private readonly RequestDelegate _next;
    private readonly GlobalAppSettings _globalAppSettings;
    /// <summary>
    /// Cached header pairs shared by all requests; null means GetHeaders must rebuild them on the
    /// next request.
    /// </summary>
    private KeyValuePair<string, StringValues>[] _headers;
    /// <summary>
    /// The SystemInfo the cached headers were built from, compared on each request to detect a
    /// change.
    /// </summary>
    private SystemInfo _currentSystemInfo;

    public AddServerVersionMiddleware(RequestDelegate next, GlobalAppSettings globalAppSettings)
    {
        _next = next;
        _globalAppSettings = globalAppSettings;
    }
        
    public async Task Invoke(HttpContext context, IWebRequest request)
    {
        if (_currentSystemInfo != SystemInfo.Current)
        {
            _currentSystemInfo = SystemInfo.Current;
            // Clearing the cache forces the headers to be rebuilt from the new SystemInfo on this
            // same request.
            _headers = null;
        }
        (_headers ?? ( _headers = GetHeaders())).Each(context.Response.Headers.Add);
        // The API version is set further down the pipeline, so it is read when the response starts.
        context.Response.OnStarting(() =>
        {
            // Indexer assignment replaces any existing value, so the version headers never end up
            // with duplicate values.
            if (request.ApiVersion == 2)
            {
                context.Response.Headers["CyveTor-Server-Version"] = SystemInfo.Current.ApplicationVersionString;
                context.Response.Headers["Server-Version"] = SystemInfo.Current.ApplicationVersionString;
            }
            return Task.CompletedTask;
        });
        await _next.Invoke(context);
    }

    /// <summary>
    /// Reads the environment from a fresh snapshot of the app settings each time the cache is
    /// rebuilt.
    /// </summary>
    private KeyValuePair<string,StringValues>[] GetHeaders()
    {
        var systemEnvironment = SystemEnvironment.CreateCurrent(SystemInfo.Current, _globalAppSettings.GetSnapshot().GetEnvironment());
        return new []
        {
            new KeyValuePair<string, StringValues>("CyveTor-Env-Application", systemEnvironment.Application),
            new KeyValuePair<string, StringValues>("CyveTor-Env-EnvironmentId", systemEnvironment.EnvironmentId),
        };
    }
}
