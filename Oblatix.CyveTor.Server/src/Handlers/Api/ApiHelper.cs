using System;
using System.Globalization;
using System.Linq;
using Microsoft.AspNetCore.Http;
using Microsoft.Net.Http.Headers;

namespace Oblatix.CyveTor.Server.Handlers.Api
{
    public static class ApiHelper
    {
        private const string VendorMediaTypePrefix = "application/vnd.cyvetor.v";
        private const string VendorMediaTypeSuffix = "+json";

        public static int MinSupportedApiVersion { get; set; } = 3;

        public static int MaxSupportedApiVersion { get; set; } = 3;

        /// <summary>
        /// Requests of the clients' interface (api/...), as opposed to the web site's.
        /// </summary>
        public static bool IsApiRequest(HttpRequest request) => request.Path.StartsWithSegments("/api");

        /// <summary>
        /// Requests that the web site's scripts make; they get 401 instead of a redirect.
        /// </summary>
        public static bool IsJavascriptRequest(HttpRequest request) => request.Headers["X-Requested-With"] == "XMLHttpRequest";

        /// <summary>
        /// The version of a vendor media type ("application/vnd.cyvetor.v3+json" is 3); null for
        /// other types.
        /// </summary>
        public static int? GetApiVersionFromContentType(HttpRequest request) => GetApiVersion(request.ContentType);

        /// <summary>
        /// The version of the first vendor media type that Accept lists.
        /// </summary>
        public static int? GetApiVersionFromAccept(HttpRequest request) =>
            request.Headers[HeaderNames.Accept].SelectMany(a => a.Split(',')).Select(GetApiVersion).FirstOrDefault(a => a != null);

        public static bool IsValidApiVersion(int? apiVersion) => apiVersion >= MinSupportedApiVersion && apiVersion <= MaxSupportedApiVersion;

        private static int? GetApiVersion(string mediaType)
        {
            var type = mediaType?.Split(';')[0].Trim();
            return type != null && type.StartsWith(VendorMediaTypePrefix, StringComparison.OrdinalIgnoreCase) && type.EndsWith(VendorMediaTypeSuffix, StringComparison.OrdinalIgnoreCase)
                && int.TryParse(type.AsSpan(VendorMediaTypePrefix.Length, type.Length - VendorMediaTypePrefix.Length - VendorMediaTypeSuffix.Length), NumberStyles.None, CultureInfo.InvariantCulture, out var version)
                ? version
                : null;
        }
    }
}
