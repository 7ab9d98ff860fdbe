/*
 * Builds the API's addresses as strings. Each public method extends a shorter address, so a change
 * to Api or Timeline moves every address built on it. Keys and query values are percent-escaped
 * before they are joined in.
 */
using System;
using System.Globalization;
using Oblatix.CyveTor.Server.Web;
using Oblatix.CyveTor.Shared;

namespace Oblatix.CyveTor.Server.Links
{
    /// <summary>
    /// The API's addresses, rooted at the request's path base ("/base/api/timelines"), so clients
    /// resolve them against the server's address.
    /// </summary>
    public class Uris : IUris
    {
        private readonly IWebRequest _request;

        public Uris(IWebRequest request)
        {
            _request = request;
        }

        /// <summary>
        /// The empty path gives the API root with no trailing slash, e.g. "/base/api".
        /// </summary>
        public string Home() => Api("");

        public string Timelines() => Api("/timelines");

        /// <summary>
        /// The key is escaped, so one containing "/" or "?" stays a single segment; for example
        /// "a/b" becomes "/timelines/a%2Fb".
        /// </summary>
        public string Timeline(string timelineKey) => Api("/timelines/" + Uri.EscapeDataString(timelineKey));

        public string TimelineChanges(string timelineKey) => Timeline(timelineKey) + "/changes";

        public string TimelineActivities(string timelineKey) => Timeline(timelineKey) + "/activities";

        public string TimelineActivityUpdates(string timelineKey) => Timeline(timelineKey) + "/activityUpdates";

        /// <summary>
        /// Both times use the round-trip "o" format in the invariant culture, and each value is
        /// escaped. The ":" and "+" of that format would otherwise be misread in a query string.
        /// The timestamp's Format text is escaped the same way.
        /// </summary>
        public string TimelineUpdatedActivities(string timelineKey, DateTime fromTime, DateTime toTime, RandomSequence updatedAfterTimestamp) =>
            TimelineActivities(timelineKey) + "?fromTime=" + Uri.EscapeDataString(fromTime.ToString("o", CultureInfo.InvariantCulture)) +
            "&toTime=" + Uri.EscapeDataString(toTime.ToString("o", CultureInfo.InvariantCulture)) +
            "&updatedAfterTimestamp=" + Uri.EscapeDataString(updatedAfterTimestamp.Format());

        public string TagCombinationList() => Api("/tagcombinationlist");

        public string ClientState() => Api("/clientstate");

        public string Token() => Api("/token");

        public string Environments() => Api("/environments");

        public string Environment(string environmentId) => Environments() + "/" + Uri.EscapeDataString(environmentId);

        public string Screenshots() => Api("/screenshots");

        public string ClientSettings() => Api("/clientsettings");

        /// <summary>
        /// The path base comes first and there is no scheme or host. UrlHelper.GetAbsoluteUrl can
        /// resolve these addresses into full URLs.
        /// </summary>
        private string Api(string path) => _request.PathBase + "/api" + path;
    }
}
