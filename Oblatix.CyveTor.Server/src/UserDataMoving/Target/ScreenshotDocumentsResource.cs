/*
 * Carries the identity of one screenshot (user, environment, capture time and sequence number) as
 * a plain data object.
 */
using System;

namespace Oblatix.CyveTor.Server.UserDataMoving.Target
{
    public class ScreenshotDocumentsResource
    {
        public string? OpenIdConnectUserId { get; set; }

        public string? EnvironmentId { get; set; }

        public DateTimeOffset ScreenshotTime { get; set; }

        public long Sequence { get; set; }

        /// <summary>
        /// Copies the four arguments into the matching properties without checks, so either string
        /// may be null.
        /// </summary>
        public static ScreenshotDocumentsResource Create(string? openIdConnectUserId, string? environmentId, DateTimeOffset screenshotTime, long sequence)
        {
            return new ScreenshotDocumentsResource
            {
                OpenIdConnectUserId = openIdConnectUserId,
                EnvironmentId = environmentId,
                ScreenshotTime = screenshotTime,
                Sequence = sequence
            };
        }
    }
}
