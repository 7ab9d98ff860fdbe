/*
 * Looks up names for many resource ids at once and returns them as a string-to-string dictionary.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Oblatix.CyveTor.Server.Security;

public interface IResourceNameProvider
{
	Task<Dictionary<string, string>> GetResourceNamesAsync(IEnumerable<string> resourceIds, CancellationToken cancellationToken);
}
