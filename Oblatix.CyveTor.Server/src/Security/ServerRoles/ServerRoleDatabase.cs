/*
 * Stores server roles as "ServerRole" documents and merges them with the built-in roles.
 * GetAllAsync returns the stored roles plus each built-in role whose id no stored role uses.
 * SaveAsync creates or updates by checking whether a document with the role's id exists.
 * RemoveUserFromAllServerRolesAsync reads through GetAllAsync and writes back through SaveAsync.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Shared.DocumentDb;

namespace Oblatix.CyveTor.Server.Security.ServerRoles;

/// <summary>
/// Server roles as "ServerRole" documents; the built-in roles count until one is stored in
/// their place.
/// </summary>
public class ServerRoleDatabase
{
    private readonly DocumentDatabase _documentDatabase;

    public ServerRoleDatabase(DocumentDatabase documentDatabase)
    {
        _documentDatabase = documentDatabase;
        documentDatabase.Configure(new DocumentConfiguration<ServerRole>()
            .SetDocumentType("ServerRole")
            .SetId(a => a.ServerRoleId, false));
    }

    public async Task<ServerRole[]> GetAllAsync(CancellationToken cancellationToken)
    {
        var stored = await _documentDatabase.GetAsync<ServerRole>(DocumentQuery.All, cancellationToken).ConfigureAwait(false);
        // A stored role with id 1 or 2 replaces the matching built-in one; stored roles come first
        // in the result.
        return stored.Concat(new[] { ServerRole.RegularUser, ServerRole.Administrator }.Where(a => stored.All(s => s.ServerRoleId != a.ServerRoleId))).ToArray();
    }

    public async Task<ServerRole> SaveAsync(ServerRole role, CancellationToken cancellationToken)
    {
        // Only timestamps are fetched, to test whether the id exists. The first save of a built-in
        // role therefore creates its document.
        var exists = (await _documentDatabase.GetTimestampsAsync<ServerRole>(DocumentQuery.All.WithIds(role.ServerRoleId.ToString()), cancellationToken).ConfigureAwait(false)).Any();
        return exists
            ? await _documentDatabase.UpdateAsync(role, cancellationToken).ConfigureAwait(false)
            : await _documentDatabase.CreateAsync(role, cancellationToken).ConfigureAwait(false);
    }

    public async Task RemoveUserFromAllServerRolesAsync(int userId, CancellationToken cancellationToken)
    {
        // Built-in roles have no user ids, so only roles whose stored document lists the user are
        // rewritten.
        foreach (var role in (await GetAllAsync(cancellationToken).ConfigureAwait(false)).Where(a => a.UserIds.Contains(userId)))
        {
            // The with-expression copies the role minus this user; each role is saved separately,
            // so a failure part way leaves earlier roles already changed.
            await SaveAsync(role with { UserIds = role.UserIds.Where(a => a != userId).ToArray() }, cancellationToken).ConfigureAwait(false);
        }
    }
}
