/*
 * Middleware that wraps the request body in a deflate or gzip decompressing stream when
 * Content-Encoding names one of them (case-insensitive), leaving other requests untouched.
 */
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;
using Oblatix.CyveTor.Shared.Helpers;
using Microsoft.AspNetCore.Http;
using Microsoft.Net.Http.Headers;

namespace Oblatix.CyveTor.Server.Hosting
{
    public class RequestDecompressionMiddleware
    {
        private readonly RequestDelegate _next;

        public RequestDecompressionMiddleware(RequestDelegate next)
        {
            _next = next;
        }

        public async Task Invoke(HttpContext context)
        {
            // StringValues converts to a comma-joined string, so a list such as "gzip, deflate"
            // matches neither branch and the body stays compressed.
            string contentEncoding = context.Request.Headers[HeaderNames.ContentEncoding];

            Stream decompress = contentEncoding.EqualsIgnoringCase("deflate")
                ? new DeflateStream(context.Request.Body, CompressionMode.Decompress)
                : contentEncoding.EqualsIgnoringCase("gzip")
                    ? new GZipStream(context.Request.Body, CompressionMode.Decompress)
                    : null;

            if (decompress != null) {
                context.Request.Body = decompress;
                // The original Content-Length counts compressed bytes, so it is removed and
                // downstream readers must read the body until the stream ends.
                context.Request.Headers.Remove(HeaderNames.ContentLength);
            }

            await _next(context);
        }
    }
}
