/*
 * Result of validating a client: success, invalid, or the user is not active.
 */
namespace Oblatix.CyveTor.Server.Handlers.WebSite;

public enum ClientValidStatus
{
	Success,
	Invalid,
	UserNotActive
}
