/*
 * Whether the HTTP configuration is registered, not registered, or in conflict.
 */
namespace Oblatix.CyveTor.Server.Hosting;

public enum HttpConfigurationState
{
	Registered,
	NotRegistered,
	Conflict
}
