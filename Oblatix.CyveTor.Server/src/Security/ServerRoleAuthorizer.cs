/*
 * Decides which operations the current request may perform. Every call rebuilds the full list of
 * allowed operations through GetAuthorizedOperationsAsync, reading all roles from
 * ServerRoleDatabase each time. The other methods only test or assert that list. The ResourceKey
 * overloads ignore the key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Server.Host;
using Oblatix.CyveTor.Server.Security.ServerRoles;
using Oblatix.CyveTor.Shared.AppSettings;

namespace Oblatix.CyveTor.Server.Security;

/// <summary>
/// The request's user may do what its server roles allow: the roles that list the user, else
/// the user's own role, else permissions.defaultServerRoleId. Roles apply to the whole server,
/// so a resource key does not narrow them. In demo mode every caller also gets ModifyNotAllowed.
/// </summary>
public class ServerRoleAuthorizer : IAuthorizer
{
    private readonly RequestStore _requestStore;
    private readonly ServerRoleDatabase _serverRoleDatabase;
    private readonly GlobalAppSettings _globalAppSettings;

    public ServerRoleAuthorizer(RequestStore requestStore, ServerRoleDatabase serverRoleDatabase, GlobalAppSettings globalAppSettings)
    {
        _requestStore = requestStore;
        _serverRoleDatabase = serverRoleDatabase;
        _globalAppSettings = globalAppSettings;
    }

    public async Task<bool> IsAuthorizedAsync(Operation operation, CancellationToken cancellationToken) =>
        (await GetAuthorizedOperationsAsync(cancellationToken)).Contains(operation);

    public Task<bool> IsAuthorizedAsync(ResourceKey resourceKey, Operation operation, CancellationToken cancellationToken) =>
        IsAuthorizedAsync(operation, cancellationToken);

    public async Task AssertAuthorizationAsync(Operation operation, CancellationToken cancellationToken = default)
    {
        // Throws SecurityException, not false, so a caller can treat failure as an exception.
        if (!await IsAuthorizedAsync(operation, cancellationToken))
            throw new SecurityException($"Operation {operation} is not allowed.");
    }

    public Task AssertAuthorizationAsync(ResourceKey resourceKey, Operation operation, CancellationToken cancellationToken) =>
        AssertAuthorizationAsync(operation, cancellationToken);

    public async Task<Operation[]> GetAuthorizedOperationsAsync(CancellationToken cancellationToken)
    {
        var snapshot = _globalAppSettings.GetSnapshot();
        var operations = new List<Operation>();
        // ModifyNotAllowed is added before the user check, so in demo mode a request without a
        // user still gets it.
        if (snapshot.DemoEnabled())
            operations.Add(Operation.ModifyNotAllowed);

        var user = _requestStore.User;
        // With no user the list holds at most ModifyNotAllowed.
        if (user != null)
        {
            var roles = await _serverRoleDatabase.GetAllAsync(cancellationToken).ConfigureAwait(false);
            // Membership wins: a user listed in any role gets every such role, and the user's own
            // role id is then ignored.
            var userRoles = roles.Where(a => a.UserIds.Contains(user.UserId)).ToArray();
            if (userRoles.Length == 0)
            {
                // Fallback chain. A user with no ServerRoleId and a setting of 2 gets role 2; with
                // neither set, RegularUser's id 1 is used. An id that matches no role leaves
                // userRoles empty, so the user gets no role operations.
                var roleId = user.ServerRoleId ?? snapshot.Get<int?>("permissions.defaultServerRoleId") ?? ServerRole.RegularUser.ServerRoleId;
                userRoles = roles.Where(a => a.ServerRoleId == roleId).ToArray();
            }
            operations.AddRange(userRoles.SelectMany(a => a.Operations));
        }

        // Distinct removes operations that several roles grant more than once.
        return operations.Distinct().ToArray();
    }

    public Task<Operation[]> GetAuthorizedOperationsAsync(ResourceKey resourceKey, CancellationToken cancellationToken) =>
        GetAuthorizedOperationsAsync(cancellationToken);

    /// <summary>
    /// Roles are not kept per resource, so there are no resource ids to list.
    /// </summary>
    public Task<string[]> GetAuthorizedResourceIdsAsync(ResourceType resourceType, Operation operation, CancellationToken cancellationToken) =>
        throw new NotSupportedException("Server roles apply to the whole server, not to single resources.");
}
