/*
 * Captures the current request's encoded URL, host, client IP, path base and parsed Accept media
 * types once, when constructed, as an IWebRequest. ApiVersion is the only settable member;
 * ContentFormatSelectorMiddleware fills it in.
 */
using System;
using System.Linq;
using System.Net.Mime;
using Oblatix.CyveTor.Server.Web;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.Net.Http.Headers;

namespace Oblatix.CyveTor.Server.Hosting
{
    public class AspNetWebRequest : IWebRequest
    {
        public Uri Url { get; }
        public string ClientAddress { get; }
        public ContentType[] AcceptTypes { get; }
        public int ApiVersion { get; set; }
        public string UserHostName { get; }
        public string PathBase { get; }

        public AspNetWebRequest(IHttpContextAccessor httpContextAccessor)
        {
            Url = new Uri(httpContextAccessor.HttpContext.Request.GetEncodedUrl());
            UserHostName = httpContextAccessor.HttpContext.Request.Host.ToString();
            ClientAddress = httpContextAccessor.HttpContext.Connection.RemoteIpAddress.ToString();
            AcceptTypes = CreateAcceptTypes(httpContextAccessor.HttpContext);
            PathBase = httpContextAccessor.HttpContext.Request.PathBase;
        }

        /// <summary>
        /// Example: "text/html, application/json;q=0.9," yields two ContentType objects, with the
        /// trailing empty entry dropped. A missing header gives an empty array, and a malformed
        /// entry throws FormatException from the ContentType constructor.
        /// </summary>
        private ContentType[] CreateAcceptTypes(HttpContext context)
        {
            return (context.Request.Headers[HeaderNames.Accept].FirstOrDefault() ?? string.Empty)
                .Split(',')
                .Select(mediaType => mediaType.Trim())
                .Where(mediaType => !string.IsNullOrEmpty(mediaType))
                .Select(mediaType => new ContentType(mediaType))
                .ToArray();
        }
    }
}
