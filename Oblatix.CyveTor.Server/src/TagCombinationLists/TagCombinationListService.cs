/*
 * Reads and writes the single stored tag combination list and its source settings, and resolves
 * which combinations apply to the current user. Writes assert the EditTagCombinationLists
 * operation first. Changing the source settings clears the list with an empty save and then asks
 * the file watcher to check. Each type is read with SingleOrDefault, so storage may hold at most
 * one document of each, or the read throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Server.Host;
using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Server.Settings;
using Oblatix.CyveTor.Shared.DocumentDb;
using Oblatix.CyveTor.Shared.Tags;
using Oblatix.CyveTor.Shared.Teams;

namespace Oblatix.CyveTor.Server.TagCombinationLists;

public class TagCombinationListService
{
    private readonly DocumentDatabase _documentDatabase;
    private readonly TeamDatabase _teamDatabase;
    private readonly IAuthorizer _authorizer;
    private readonly RequestStore _requestStore;
    private readonly TagCombinationListFileWatcher _tagCombinationListFileWatcher;

    public TagCombinationListService(
        DocumentDatabase documentDatabase,
        TeamDatabase teamDatabase,
        IAuthorizer authorizer,
        RequestStore requestStore,
        TagCombinationListFileWatcher tagCombinationListFileWatcher,
        TagCombinationListDocumentDbConfigurator tagCombinationListDocumentDbConfigurator
        )
    {
        _documentDatabase = documentDatabase;
        _teamDatabase = teamDatabase;
        _authorizer = authorizer;
        _requestStore = requestStore;
        _tagCombinationListFileWatcher = tagCombinationListFileWatcher;
        // Each new service instance calls this before use, so the document database is configured
        // for these types before any read or write.
        tagCombinationListDocumentDbConfigurator.EnsureConfigured();
    }

    public async Task<TagCombinationListDocument> GetAsync(CancellationToken cancellationToken)
    {
        // Null when nothing is stored; more than one stored list makes SingleOrDefault throw.
        var tagCombinationListDto = (await _documentDatabase.GetAsync<TagCombinationListDto>(DocumentQuery.All, cancellationToken).ConfigureAwait(false)).SingleOrDefault();
        if (tagCombinationListDto == null)
        {
            return null;
        }
        var tagCombinationListDocument = new TagCombinationListDocument();
        // Rebuilt from the stored parsed and unparsed combinations together with the stored update
        // time.
        tagCombinationListDocument.SetTagCombinations(tagCombinationListDto.TagCombinations, tagCombinationListDto.UnparsedTagCombinations, tagCombinationListDto.UpdatedUtcTime);
        return tagCombinationListDocument;
    }

    public async Task<TagCombinationListDocument> SaveAsync(Dictionary<string[], string[]> tagCombinations, CancellationToken cancellationToken)
    {
        // Authorization is asserted before anything is read or written.
        await _authorizer.AssertAuthorizationAsync(Operation.EditTagCombinationLists, CancellationToken.None);
        var existing = (await _documentDatabase.GetAsync<TagCombinationListDto>(DocumentQuery.All, cancellationToken).ConfigureAwait(false)).SingleOrDefault();
        // The document built from the input supplies both the parsed and the unparsed combinations
        // that are stored.
        var document = TagCombinationListDocument.Create(tagCombinations);
        var dto = new TagCombinationListDto
        {
            TagCombinations = document.TagCombinations,
            UnparsedTagCombinations = document.UnparsedTagCombinations,
        };
        // Creates when no list exists and updates otherwise. dto is replaced by the database
        // result so the update time assigned by storage can be copied onto the document.
        dto = existing == null
            ? await _documentDatabase.CreateAsync(dto, cancellationToken).ConfigureAwait(false)
            : await _documentDatabase.UpdateAsync(dto, cancellationToken).ConfigureAwait(false);
        document.SetUpdatedUtcTime(dto.UpdatedUtcTime);
        return document;
    }

    public async Task SetSourceSettingsAsync(TagCombinationListSourceSettingsDocument sourceSettings, CancellationToken cancellationToken)
    {
        await _authorizer.AssertAuthorizationAsync(Operation.EditTagCombinationLists, cancellationToken).ConfigureAwait(false);
        var existing = (await _documentDatabase.GetAsync<TagCombinationListSourceSettingsDto>(DocumentQuery.All, cancellationToken).ConfigureAwait(false)).SingleOrDefault();
        var newDto = new TagCombinationListSourceSettingsDto
        {
            SourceFilePath = sourceSettings.SourceFilePath,
            SourceType = (int)sourceSettings.SourceType,
        };
        TagCombinationListSourceSettingsDto oldDto;
        if (existing == null)
        {
            await _documentDatabase.CreateAsync(newDto, cancellationToken).ConfigureAwait(false);
            // With nothing stored, the old settings count as the default (Manual, no path), so
            // saving Manual for the first time does not trigger the reset below.
            oldDto = new TagCombinationListSourceSettingsDto
            {
                SourceFilePath = TagCombinationListSourceSettingsDocument.Default.SourceFilePath,
                SourceType = (int)TagCombinationListSourceSettingsDocument.Default.SourceType,
            };
        }
        else
        {
            oldDto = existing;
            // This update runs with CancellationToken.None, so the caller's token cannot cancel
            // it.
            await _documentDatabase.UpdateAsync(newDto, CancellationToken.None).ConfigureAwait(false);
        }
        // Reset only on a real change: File "a.txt" to File "b.txt" triggers it, while Manual to
        // Manual does not.
        if (oldDto.SourceFilePath != newDto.SourceFilePath || oldDto.SourceType != newDto.SourceType)
        {
            // Saving an empty dictionary clears the list and asserts authorization again. The
            // watcher check then runs, with this service passed to it.
            await SaveAsync(new Dictionary<string[], string[]>(), cancellationToken).ConfigureAwait(false);
            await _tagCombinationListFileWatcher.CheckAsync(this, cancellationToken).ConfigureAwait(false);
        }
    }

    public async Task<TagCombinationListSourceSettingsDocument> GetSourceSettingsAsync(CancellationToken cancellationToken)
    {
        var documents = (await _documentDatabase.GetAsync<TagCombinationListSourceSettingsDto>(DocumentQuery.All, cancellationToken).ConfigureAwait(false));
        var document = documents.SingleOrDefault();
        if (document == null)
        {
            // Nothing stored gives the shared Manual default.
            return TagCombinationListSourceSettingsDocument.Default;
        }

        // The stored int is mapped back to a settings document. Manual and Service ignore any
        // stored path, and unknown values fall back to Default.
        switch (document.SourceType)
        {
            case (int)TagCombinationListSourceType.Manual:
                return TagCombinationListSourceSettingsDocument.CreateManual();
            case (int)TagCombinationListSourceType.Service:
                return TagCombinationListSourceSettingsDocument.CreateService();
            case (int)TagCombinationListSourceType.File:
                return TagCombinationListSourceSettingsDocument.CreateFile(document.SourceFilePath);
            default:
                return TagCombinationListSourceSettingsDocument.Default;
        }
    }

    public async Task<string[]> GetCurrentUserTagCombinationsAsync(TagCombinationListDocument tagCombinationListDocument, CancellationToken cancellationToken)
    {
        // With no document, or a document with no combinations, the result is an empty array.
        if (tagCombinationListDocument?.TagCombinations == null)
        {
            return new string[0];
        }
        var username = _requestStore.User.Username;

        // Names of the teams the current user belongs to, matched case-insensitively.
        var teamNames = (await _teamDatabase.GetAllAsync(cancellationToken).ConfigureAwait(false))
            .Where(a => a.Members.Any(c => c.UserId == _requestStore.User.UserId))
            .Select(a => a.Name)
            .ToHashSet(StringComparer.InvariantCultureIgnoreCase);

        return TagsParser.TagCombinations.GetForTeamOrUser(tagCombinationListDocument.TagCombinations, username, teamNames);
    }
}
