/*
 * Registers the two tag combination list document types with the document database, once per
 * configurator instance. EnsureConfigured holds a lock and sets the flag only after both Configure
 * calls, so repeated or concurrent callers configure once. If a Configure call throws, the flag
 * stays false and the next call tries again.
 */
using System;
using System.Linq.Expressions;
using Oblatix.CyveTor.Shared.DocumentDb;

namespace Oblatix.CyveTor.Server.TagCombinationLists
{
    public class TagCombinationListDocumentDbConfigurator
    {
        private readonly DocumentDatabase _documentDatabase;
        private bool _isConfigured;
        private readonly object _syncRoot = new object();

        public TagCombinationListDocumentDbConfigurator(DocumentDatabase documentDatabase)
        {
            _documentDatabase = documentDatabase;
        }

        public void EnsureConfigured()
        {
            lock (_syncRoot)
            {
                if (_isConfigured)
                {
                    return;
                }

                _documentDatabase.Configure<TagCombinationListSourceSettingsDto>(DocumentConfiguration.Create<TagCombinationListSourceSettingsDto>().SetDocumentType("TagCombinationListSourceSettings"));
                // UpdatedUtcTime is left out of the serialized body; the update-metadata callback
                // copies the document metadata's UpdatedUtcTime onto the DTO instead.
                _documentDatabase.Configure<TagCombinationListDto>(DocumentConfiguration.Create<TagCombinationListDto>().SetDocumentType("TagCombinationList").DoNotSerialize(x => x.UpdatedUtcTime).SetUpdateDocumentMetadata((a, m) =>
                {
                    a.UpdatedUtcTime = m.UpdatedUtcTime;
                    return a;
                }));
                _isConfigured = true;
            }
        }
    }

    public class TagCombinationListDto
    {
        public string[] TagCombinations { get; set; }
        public string[] UnparsedTagCombinations { get; set; }
        public DateTime UpdatedUtcTime { get; set; }
    }
}
