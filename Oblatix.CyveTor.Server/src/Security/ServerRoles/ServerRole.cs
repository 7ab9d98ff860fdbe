using System;
using System.Linq;

namespace Oblatix.CyveTor.Server.Security.ServerRoles;

/// <summary>
/// The operations that a role's members may do on the whole server. A user in no role has the
/// role that permissions.defaultServerRoleId names (or the one the user record names).
/// </summary>
public record ServerRole
{
    public static readonly ServerRole RegularUser = new ServerRole
    {
        ServerRoleId = 1, Name = "RegularUser"
    };

    public static readonly ServerRole Administrator = new ServerRole
    {
        ServerRoleId = 2, Name = "Administrator",
        Operations = Enum.GetValues<Operation>().Except(new[] { Operation.ModifyNotAllowed, Operation.AccessDenied }).ToArray()
    };

    public int ServerRoleId { get; init; }

    public string Name { get; init; }

    public Operation[] Operations { get; init; } = Array.Empty<Operation>();

    public int[] UserIds { get; init; } = Array.Empty<int>();
}
