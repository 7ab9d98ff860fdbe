/*
 * Where a tag combination list comes from: manual entry, a file, or a service.
 */
namespace Oblatix.CyveTor.Server.TagCombinationLists;

public enum TagCombinationListSourceType
{
	Manual,
	File,
	Service
}
