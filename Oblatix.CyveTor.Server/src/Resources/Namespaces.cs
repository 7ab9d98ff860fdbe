/*
 * Holds the constant for the default namespace name used with resources.
 */
using JetBrains.Annotations;

namespace Oblatix.CyveTor.Server.Resources;

[PublicAPI]
public static class Namespaces
{
	public const string Default = "";
}
