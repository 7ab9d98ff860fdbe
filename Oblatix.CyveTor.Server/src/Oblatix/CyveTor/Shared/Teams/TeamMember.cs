using Newtonsoft.Json;

namespace Oblatix.CyveTor.Shared.Teams
{
    /// <summary>
    /// A user in a team, or only one of the user's devices when DeviceName is set. Stored as
    /// memberId and deviceName, as the migrator writes team members.
    /// </summary>
    public record TeamMember([property: JsonProperty("memberId")] int UserId, string DeviceName);
}
