/*
 * Serves the web UI's tag combination list endpoints: reading the saved list, loading the edit
 * form, and saving a new source choice. Each action asserts the EditTagCombinationLists operation
 * through the authorizer before it calls TagCombinationListService. The POST first checks
 * ModifyNotAllowed, and non-manual sources must also pass the IsNotCloud policy. Results are
 * returned as plain model objects that the framework serializes.
 */
using Oblatix.CyveTor.Server.Links;
using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Server.TagCombinationLists;
using Oblatix.CyveTor.Server.Web;
using Oblatix.CyveTor.Shared.Tags;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Oblatix.CyveTor.Server.Handlers.WebSite
{

    [Route("ui-api/tags")]
    public class TagsController : Controller
    {
        readonly TagCombinationListService _tagCombinationListService;
        readonly UrlHelper _urlHelper;
        readonly IAuthorizer _authorizer;
        readonly IUris _uris;
        readonly IAuthorizationService _authorizationService;

        public TagsController(
            TagCombinationListService tagCombinationListService,
            UrlHelper urlHelper,
            IAuthorizer authorizer,
            IUris uris,
            IAuthorizationService authorizationService)
        {
            _tagCombinationListService = tagCombinationListService;
            _urlHelper = urlHelper;
            _authorizer = authorizer;
            _uris = uris;
            _authorizationService = authorizationService;
        }

        [Authorize]
        [HttpGet("")]
        public async Task<object> Get(CancellationToken cancellationToken)
        {
            await _authorizer.AssertAuthorizationAsync(Operation.EditTagCombinationLists, cancellationToken);

            var tagCombinationListDocument = await _tagCombinationListService.GetAsync(cancellationToken);

            var handler = new TagsHandler_Tags();

            // With no stored document the handler keeps its defaults: AreTagsDefined false,
            // LastUpdate the default DateTime and ManualTags null.
            if (tagCombinationListDocument != null)
            {
                handler.ManualTags = tagCombinationListDocument.TagCombinations;
                // Converts from UTC to the server's local time zone, not the caller's.
                handler.LastUpdate = tagCombinationListDocument.UpdatedUtcTime.ToLocalTime();
                handler.AreTagsDefined = handler.ManualTags.Any();
            }

            return handler;
        }

        [Authorize]
        [HttpGet("editTags")]
        public async Task<object> EditTags(CancellationToken cancellationToken)
        {
            await _authorizer.AssertAuthorizationAsync(Operation.EditTagCombinationLists, cancellationToken);

            var sourceSettings = await _tagCombinationListService.GetSourceSettingsAsync(cancellationToken);

            var handler = new TagsHandler_EditTags
            {
                SourceType = sourceSettings.SourceType,
                FileLocation = sourceSettings.SourceFilePath,
                TagCombinationListUrl = _urlHelper.GetAbsoluteUrl(_uris.TagCombinationList()).TrimEnd('?')
            };

            // Manual tags are loaded only for the Manual source; for File or Service sources
            // ManualTags stays null.
            if (sourceSettings.SourceType == TagCombinationListSourceType.Manual)
            {
                var tagCombinationListDocument = await _tagCombinationListService.GetAsync(cancellationToken);

                if (tagCombinationListDocument == null)
                {
                    handler.ManualTags = new string[] { };
                }
                else
                {
                    // Prefers the unparsed stored text and falls back to the parsed combinations
                    // only when that is null.
                    handler.ManualTags = tagCombinationListDocument.UnparsedTagCombinations ?? tagCombinationListDocument.TagCombinations;
                }
            }

            return handler;
        }

        [Authorize]
        [HttpPost("editTags")]
        public async Task EditTags(string inputType, string fileLocation, string manualTags)
        {
            // A caller authorized for ModifyNotAllowed gets a silent return: nothing is changed
            // and no error is raised.
            var modifyNotAllowed = await _authorizer.IsAuthorizedAsync(Operation.ModifyNotAllowed, CancellationToken.None);

            if (modifyNotAllowed)
            {
                return;
            }

            await _authorizer.AssertAuthorizationAsync(Operation.EditTagCombinationLists, CancellationToken.None);

            // An unrecognized or null inputType falls back to Manual. Enum.TryParse also accepts
            // numeric strings, so "1" parses to the value 1 even when no member has that value.
            if (!Enum.TryParse(inputType, out TagCombinationListSourceType sourceType))
            {
                sourceType = TagCombinationListSourceType.Manual;
            }

            // Only non-manual sources are checked against the IsNotCloud policy, so Manual always
            // passes this step.
            if (
                sourceType != TagCombinationListSourceType.Manual &&
                !(await _authorizationService.AuthorizeAsync(User, AuthorizationPolicies.IsNotCloud)).Succeeded)
            {
                throw new InvalidOperationException("Only manual tag type is supported.");
            }

            if (sourceType == TagCombinationListSourceType.File)
            {
                // fileLocation is passed through as received, with no check here.
                await _tagCombinationListService.SetSourceSettingsAsync(TagCombinationListSourceSettingsDocument.CreateFile(fileLocation), CancellationToken.None);
            }
            else if (sourceType == TagCombinationListSourceType.Service)
            {
                await _tagCombinationListService.SetSourceSettingsAsync(TagCombinationListSourceSettingsDocument.CreateService(), CancellationToken.None);
            }
            else
            {
                // The source is switched to Manual first, then the manualTags text is parsed by
                // the line parser and saved as the list.
                await _tagCombinationListService.SetSourceSettingsAsync(TagCombinationListSourceSettingsDocument.CreateManual(), CancellationToken.None);
                await _tagCombinationListService.SaveAsync(TagsParser.LineParser.ParseTagCombinationLists(manualTags), CancellationToken.None);
            }
        }
    }

    /// <summary>
    /// Response model for the editTags GET. ManualTags is filled only for the Manual source, and
    /// TagCombinationListUrl is the absolute list URL.
    /// </summary>
    public class TagsHandler_EditTags
    {
        public TagCombinationListSourceType SourceType { get; set; }

        public string FileLocation { get; set; }

        public string[] ManualTags { get; set; }

        public string TagCombinationListUrl { get; set; }
    }

    /// <summary>
    /// Response model for the list GET. All three values stay at their defaults when no document is
    /// stored.
    /// </summary>
    public class TagsHandler_Tags
    {
        public bool AreTagsDefined { get; set; }

        public DateTime LastUpdate { get; set; }

        public string[] ManualTags { get; set; }
    }

    public class SaveTeamGetModel
    {
        public string Name { get; set; }

        public string[] AllUsers { get; set; }

        public string[] Users { get; set; }
    }

    public class TeamModel
    {
        public int TeamId { get; set; }

        public string Name { get; set; }

        public int Count { get; set; }

    }
}
