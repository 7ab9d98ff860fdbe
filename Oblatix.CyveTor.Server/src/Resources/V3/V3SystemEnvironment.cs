/*
 * Maps a system environment to its API form, and falls back to a separate environment id when the
 * system environment is missing.
 */
using Oblatix.CyveTor.Shared.SystemInformation;

namespace Oblatix.CyveTor.Server.Resources.V3
{
    public class V3SystemEnvironment
    {
        /// <summary>
        /// Returns null only when both inputs are null. When systemEnvironment is present, its own
        /// id wins over the argument. With ("x", null) the result has EnvironmentId "x" and a null
        /// DeviceName.
        /// </summary>
        public static V3SystemEnvironment Create(string timelineEnvironmentId, SystemEnvironment systemEnvironment) =>
            systemEnvironment == null && timelineEnvironmentId == null
                ? null
                : new V3SystemEnvironment
                {
                    EnvironmentId = systemEnvironment?.EnvironmentId ?? timelineEnvironmentId,
                    DeviceName = systemEnvironment?.DeviceName
                };

        public string EnvironmentId { get; set; }

        public string DeviceName { get; set; }
    }
}
