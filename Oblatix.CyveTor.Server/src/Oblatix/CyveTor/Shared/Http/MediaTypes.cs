/*
 * Media type strings kept as constants, so they compile into callers as literal values.
 */
namespace Oblatix.CyveTor.Shared.Http
{
    public static class MediaTypes
    {
        public const string ApplicationJson = "application/json";

        public const string ApplicationXml = "application/xml";

        public const string ImagePng = "image/png";
    }
}
