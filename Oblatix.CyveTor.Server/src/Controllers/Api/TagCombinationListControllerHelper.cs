/*
 * Serves and stores tag combination lists over the API. A read returns either the full list or the
 * current user's subset, tagged with an ETag so unchanged content can be answered with 304. A
 * write collects the top-level and per-user combinations into a dictionary keyed by user arrays.
 * It rejects the write unless the configured source type is Service, saves through
 * TagCombinationListService, and returns the saved list as the current user sees it.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Server.Links;
using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Server.TagCombinationLists;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Primitives;
using Microsoft.Net.Http.Headers;
using Oblatix.CyveTor.Server.Resources.V3;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.Tags;

namespace Oblatix.CyveTor.Server.Controllers.Api
{
    public class TagCombinationListControllerHelper
    {
        private readonly IAuthorizer _authorizer;
        private readonly TagCombinationListService _tagCombinationListService;
        private readonly IUris _uris;

        public TagCombinationListControllerHelper(
            TagCombinationListService tagCombinationListService,
            IAuthorizer authorizer,
            IUris uris)
        {
            _tagCombinationListService = tagCombinationListService;
            _authorizer = authorizer;
            _uris = uris;
        }

        public async Task<IActionResult> GetTagCombinationListAsync(
            bool? getAll,
            HttpContext httpContext,
            CancellationToken cancellationToken)
        {
            // Asking for the full list requires the EditTagCombinationLists permission. That check
            // runs before anything is read, so a caller without it never gets the data.
            if (getAll == true)
            {
                await _authorizer.AssertAuthorizationAsync(Operation.EditTagCombinationLists, cancellationToken);
            }

            TagCombinationListDocument tagCombinationListDocument = await _tagCombinationListService.GetAsync(cancellationToken);
            // With getAll, the whole stored list is returned, or an empty array when no document
            // exists. Otherwise the service narrows the document down to the current user's
            // combinations.
            string[] tagCombinations = getAll == true
                ? tagCombinationListDocument == null
                    ? new string[0]
                    : tagCombinationListDocument.TagCombinations
                : await _tagCombinationListService.GetCurrentUserTagCombinationsAsync(
                    tagCombinationListDocument, cancellationToken);

            // The ETag header is added before the If-None-Match comparison, so both the 304 and
            // the 200 responses carry it.
            string eTag = CreateETag(tagCombinations);
            StringValues ifNoneMatch = httpContext.Request.Headers[HeaderNames.IfNoneMatch];
            httpContext.Response.Headers.Add(HeaderNames.ETag, eTag);

            // The If-None-Match header only matches when its whole value equals the quoted hash
            // exactly.
            if (ifNoneMatch == eTag)
            {
                return new StatusCodeResult(StatusCodes.Status304NotModified);
            }

            return new ObjectResult(
                V3TagCombinationListResource.Create(_uris, tagCombinations));
        }

        public async Task<IActionResult> SetTagCombinationListAsync(V3TagCombinationListResource tagCombinationList)
        {
            // The anonymity check comes before body validation. An anonymous caller therefore gets
            // a 200 with a message even for a null body, and nothing is saved.
            bool isAnonymous =
                await _authorizer.IsAuthorizedAsync(Operation.ModifyNotAllowed, CancellationToken.None);

            if (isAnonymous)
            {
                return new ObjectResult("Anonymous user. Modify not allowed.") { StatusCode = StatusCodes.Status200OK };
            }

            // The empty-array key holds the top-level combinations. Each other key is the Users
            // array of one per-user list. Add throws if the same array instance is used as a key
            // twice.
            var tagCombinations = new Dictionary<string[], string[]>();

            if (tagCombinationList == null)
            {
                return new ObjectResult("Invalid tag combination list.") { StatusCode = StatusCodes.Status400BadRequest };
            }

            if (tagCombinationList.TagCombinations != null)
            {
                tagCombinations.Add(new string[] { }, tagCombinationList.TagCombinations);
            }

            if (tagCombinationList.UserTagCombinationLists != null)
            {
                foreach (V3UserTagCombinationList userTagCombinationList in tagCombinationList.UserTagCombinationLists)
                {
                    tagCombinations.Add(userTagCombinationList.Users, userTagCombinationList.TagCombinations);
                }
            }

            TagCombinationListSourceSettingsDocument tagCombinationListSourceSettingsDocument =
                await _tagCombinationListService.GetSourceSettingsAsync(CancellationToken.None);

            // The source type is checked only after the body has been parsed and just before
            // saving, so a valid body is still rejected with 400 unless the source is Service.
            if (tagCombinationListSourceSettingsDocument.SourceType !=
                TagCombinationListSourceType.Service)
            {
                return new ObjectResult("Tag combination source type is not set to 'Service'. ") { StatusCode = StatusCodes.Status400BadRequest };
            }

            TagCombinationListDocument tagCombinationListDocument;
            try
            {
                tagCombinationListDocument = await _tagCombinationListService.SaveAsync(
                    tagCombinations, CancellationToken.None);
            }
            catch (InvalidTagNameException e)
            {
                return new ObjectResult("Cannot store tag combination list. " + e.Message) { StatusCode = StatusCodes.Status400BadRequest };
            }

            // The response shows the saved document filtered for the current user, not everything
            // that was uploaded.
            string[] userTagCombinations = await _tagCombinationListService.GetCurrentUserTagCombinationsAsync(
                tagCombinationListDocument, CancellationToken.None);

            return new ObjectResult(V3TagCombinationListResource.Create(_uris, userTagCombinations));
        }

        /// <summary>
        /// The tags are joined with newlines and hashed, and the base64 hash is wrapped in double
        /// quotes. For example, ["a","b"] hashes "a\nb" and yields "\"&lt;hash&gt;\"".
        /// </summary>
        private static string CreateETag(string[] tags)
        {
            return "\"" + HashHelper.GetHashAsBase64String(string.Join('\n', tags)) + "\"";
        }
    }
}
