/*
 * Three string constants that name kinds of environment for the website controllers.
 */
using JetBrains.Annotations;

namespace Oblatix.CyveTor.Server.Controllers.WebSite;

[PublicAPI]
public static class EnvironmentTypes
{
	public const string Server = "Server";

	public const string Device = "Device";

	public const string Producticity = "Productivity";
}
