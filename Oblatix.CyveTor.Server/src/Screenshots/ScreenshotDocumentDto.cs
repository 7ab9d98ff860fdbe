/*
 * Storage form of a screenshot record with public setters and a Timestamp string. Its id helpers
 * split the combined id at the first '/'.
 */
using System;

namespace Oblatix.CyveTor.Server.Screenshots
{
    /// <summary>
    /// Storage form of ScreenshotDocument; its document id is "{userId}/{environmentId}".
    /// </summary>
    public class ScreenshotDocumentDto
    {
        public string UserId { get; set; }

        public string EnvironmentId { get; set; }

        public string StorageId { get; set; }

        public DateTimeOffset ScreenshotTime { get; set; }

        public long Sequence { get; set; }

        public string Timestamp { get; set; }

        public DateTime UpdatedUtcTime { get; set; }

        /// <summary>
        /// Example: user "12" and environment "e1" give "12/e1".
        /// </summary>
        public static string CreateComputedId(string userId, string environmentId)
        {
            return userId + "/" + environmentId;
        }

        public static string GetUserIdFromComputedId(string computedId)
        {
            // Takes the part before the first '/'. An id without '/' makes Substring get length -1
            // and throw ArgumentOutOfRangeException.
            return computedId.Substring(0, computedId.IndexOf('/'));
        }

        public static string GetEnvironmentIdFromComputedId(string computedId)
        {
            // Takes everything after the first '/': "12/e/x" gives "e/x".
            return computedId.Substring(computedId.IndexOf('/') + 1);
        }
    }
}
