/*
 * Stored form of the source settings, with the source type kept as its int value.
 */
namespace Oblatix.CyveTor.Server.TagCombinationLists;

public class TagCombinationListSourceSettingsDto
{
    public int SourceType { get; set; }
        
    public string SourceFilePath { get; set; }
}
