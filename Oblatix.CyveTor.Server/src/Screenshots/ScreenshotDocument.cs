/*
 * A user's screenshot record for one environment. Values are set only through Create and
 * SetUpdatedUtcTime.
 */
using System;

namespace Oblatix.CyveTor.Server.Screenshots
{
    /// <summary>
    /// Where a user's screenshots from one environment are stored, and the time and sequence of
    /// the last one.
    /// </summary>
    public class ScreenshotDocument
    {
        public string UserId { get; private set; }

        public string EnvironmentId { get; private set; }

        public string StorageId { get; private set; }

        public DateTimeOffset ScreenshotTime { get; private set; }

        public long Sequence { get; private set; }

        public DateTime UpdatedUtcTime { get; private set; }

        /// <summary>
        /// UpdatedUtcTime is left at its default here; call SetUpdatedUtcTime to fill it before the
        /// record is used.
        /// </summary>
        public static ScreenshotDocument Create(string userId, string environmentId, string storageId, DateTimeOffset screenshotTime, long sequence)
        {
            return new ScreenshotDocument
            {
                UserId = userId,
                EnvironmentId = environmentId,
                StorageId = storageId,
                ScreenshotTime = screenshotTime,
                Sequence = sequence
            };
        }

        /// <summary>
        /// The only member that changes a record after Create.
        /// </summary>
        public void SetUpdatedUtcTime(DateTime updatedUtcTime)
        {
            UpdatedUtcTime = updatedUtcTime;
        }
    }
}
