/*
 * Two default category kinds, numbered from one: Productive is 1, Unproductive is 2.
 */
using JetBrains.Annotations;

namespace Oblatix.CyveTor.Server.Categories;

[PublicAPI]
public enum DefaultCategoryType
{
	Productive = 1,
	Unproductive
}
