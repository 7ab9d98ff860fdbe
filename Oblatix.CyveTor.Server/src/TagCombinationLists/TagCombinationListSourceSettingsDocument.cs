/*
 * Source settings for the tag combination list: Manual, Service, or File with a path. Values are
 * set only through the factory methods, since the setters are private.
 */
namespace Oblatix.CyveTor.Server.TagCombinationLists;

public class TagCombinationListSourceSettingsDocument
{
    /// <summary>
    /// A single shared Manual instance, used when nothing is stored or the stored type is unknown;
    /// its private setters keep it unchanged.
    /// </summary>
    public static readonly TagCombinationListSourceSettingsDocument Default = CreateManual();

    public static TagCombinationListSourceSettingsDocument CreateManual()
    {
        return new TagCombinationListSourceSettingsDocument
        {
            SourceType = TagCombinationListSourceType.Manual
        };
    }

    public static TagCombinationListSourceSettingsDocument CreateService()
    {
        return new TagCombinationListSourceSettingsDocument
        {
            SourceType = TagCombinationListSourceType.Service
        };
    }

    public static TagCombinationListSourceSettingsDocument CreateFile(string filePath)
    {
        return new TagCombinationListSourceSettingsDocument
        {
            SourceType = TagCombinationListSourceType.File,
            SourceFilePath = filePath
        };
    }

    public TagCombinationListSourceType SourceType { get; private set; }

    /// <summary>
    /// Set only by CreateFile; null for Manual and Service.
    /// </summary>
    public string SourceFilePath { get; private set; }
}
