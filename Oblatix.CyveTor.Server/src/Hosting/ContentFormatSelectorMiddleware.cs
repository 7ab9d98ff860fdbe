/*
 * Middleware that sets IWebRequest.ApiVersion from the versions that ApiHelper finds in the
 * Content-Type and Accept headers. When either holds an invalid version, it answers 415 and ends
 * the pipeline.
 */
using System.IO.Compression;
using System.Net.Mime;
using System.Threading.Tasks;
using Oblatix.CyveTor.Server.Handlers.Api;
using Oblatix.CyveTor.Server.Web;
using Oblatix.CyveTor.Shared.Helpers;
using Microsoft.AspNetCore.Http;
using Microsoft.Net.Http.Headers;

namespace Oblatix.CyveTor.Server.Hosting
{
    public class ContentFormatSelectorMiddleware
    {
        private readonly RequestDelegate _next;

        public ContentFormatSelectorMiddleware(RequestDelegate next)
        {
            _next = next;
        }
        
        /// <summary>
        /// Accept is read after Content-Type and overrides it. If Accept yields no version, 3 is
        /// assigned even when Content-Type supplied one, so Content-Type alone only matters for the
        /// 415 check.
        /// </summary>
        public async Task Invoke(HttpContext context, IWebRequest request)
        {
            var apiVersionFromContentType = ApiHelper.GetApiVersionFromContentType(context.Request);
            if (apiVersionFromContentType != null) {
                if (!ApiHelper.IsValidApiVersion(apiVersionFromContentType)) {
                    // The response is written here and _next is skipped, so later middleware never
                    // sees the request.
                    context.Response.StatusCode = 415;
                    await context.Response.WriteAsync($"Unsupported content type: {context.Request.ContentType}");
                    return;
                }

                request.ApiVersion = apiVersionFromContentType.Value;
            }

            var apiVersionFromAccept = ApiHelper.GetApiVersionFromAccept(context.Request);
            if (apiVersionFromAccept != null) {
                if (!ApiHelper.IsValidApiVersion(apiVersionFromAccept)) {
                    context.Response.StatusCode = 415;
                    await context.Response.WriteAsync($"Unsupported accept: {context.Request.Headers[HeaderNames.Accept]}");
                    return;
                }

                request.ApiVersion = apiVersionFromAccept.Value;
            } else {
                // Default version
                request.ApiVersion = 3;
            }

            await _next(context);
        }
    }
}
