/*
 * Kinds of securable resource, numbered from one: Server is 1, Team is 2.
 */
using JetBrains.Annotations;

namespace Oblatix.CyveTor.Server.Security;

[PublicAPI]
public enum ResourceType
{
	Server = 1,
	Team
}
