/*
 * Pairs an environment id with an optional sequence number for the screenshots resource; a null
 * sequence stays null rather than being defaulted.
 */
namespace Oblatix.CyveTor.Server.Resources.V3
{
    public class V3ScreenshotEnvironment
    {
        public static V3ScreenshotEnvironment Create(string environmentId, long? sequence) => new V3ScreenshotEnvironment
        {
            EnvironmentId = environmentId,
            Sequence = sequence
        };

        public string EnvironmentId { get; set; }

        public long? Sequence { get; set; }
    }
}
