/*
 * Serves the data for the personal add-tag screen: a signed-in user's recent tag combinations with
 * display names, colors and billable flags, plus the tag combinations offered to that user. Get
 * first loads the user's server tag timeline and lets the activity report catch up to its last
 * change. It then chains lookups: recent tags, their group lists by combination, and the groups
 * those lists reference. The remaining classes are plain data shapes exchanged with the UI.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Server.Host;
using Oblatix.CyveTor.Server.ServerTagging;
using Oblatix.CyveTor.Server.TagCombinationLists;
using Oblatix.CyveTor.Shared.Reporting;
using Oblatix.CyveTor.Shared.Reporting.ActivityReport;
using Oblatix.CyveTor.Shared.Reporting.ReportQueries.RecentTags;
using Oblatix.CyveTor.Shared.Tags;
using Oblatix.CyveTor.Shared.Tags.Labels;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
#nullable enable
namespace Oblatix.CyveTor.Server.Handlers.WebSite.Personal
{
    /// <summary>
    /// Combined with the route on Get, the endpoint is ui-api/personal/addTag/get.
    /// </summary>
    [Route("ui-api/personal/addTag")]
    public class AddTagController : Controller
    {
        private readonly RecentTagsReport _recentTagsReport;
        private readonly ReportService _reportService;
        private readonly RequestStore _requestStore;
        private readonly TagCombinationListService _tagCombinationListService;
        private readonly ServerTagTimelineService _serverTagTimelineService;
        private readonly IActivityReportDatabase _activityReportDatabase;

        public AddTagController(RecentTagsReport recentTagsReport, ReportService reportService, RequestStore requestStore, TagCombinationListService tagCombinationListService,
            ServerTagTimelineService serverTagTimelineService,
            IActivityReportDatabase activityReportDatabase)
        {
            _recentTagsReport = recentTagsReport;
            _reportService = reportService;
            _requestStore = requestStore;
            _tagCombinationListService = tagCombinationListService;
            _serverTagTimelineService = serverTagTimelineService;
            _activityReportDatabase = activityReportDatabase;
        }
        
        [Authorize]
        [HttpGet]
        [Route("get")]
        public async Task<object?> Get(CancellationToken cancellationToken)
        {
            var serverTagTimeline = await _serverTagTimelineService.GetServerTagTimelineAsync(_requestStore.User, cancellationToken);
            // A user without a timeline gets a null response, and none of the later lookups run.
            if (serverTagTimeline == null)
                return null;

            // Sequence is null when the timeline has no last change, and then there is nothing to
            // wait for.
            var lastChangeSequence = serverTagTimeline.GetLastChangeId()?.Sequence;
            if (lastChangeSequence != null)
            {
                // Asks the report service to wait for the Activity report under this publish key
                // up to the latest change sequence, with a five-second limit, so the recent tags
                // read below can include the user's newest change.
                await _reportService.WaitForReportAsync("Activity", serverTagTimeline.PublishKey, lastChangeSequence.Value, TimeSpan.FromSeconds(5),
                    cancellationToken);
            }

            // The user's offered combinations feed both the recent-tags query and the response.
            var serverTags = await GetServerTagCombinationsAsync(cancellationToken);
            var recentTags = await _recentTagsReport.GetAsync(new GetRecentTagsQuery(new[] { serverTagTimeline.PublishKey }, serverTags), cancellationToken);
            // Combinations are de-duplicated case-insensitively so each group list is requested
            // once.
            var groupLists = await _activityReportDatabase.EntityReportDatabase.GetGroupListsAsync(serverTagTimeline.PublishKey, recentTags.Select(a => a.TagCombination).Distinct(StringComparer.OrdinalIgnoreCase).ToArray(), cancellationToken);
            // The case-insensitive comparer lets recent-tag combinations find their list
            // regardless of case; ToDictionary throws if two returned lists have keys differing
            // only in case.
            var groupListsByKey = groupLists.ToDictionary(a => a.Key, StringComparer.OrdinalIgnoreCase);
            // Group ids from all lists are merged and de-duplicated so every referenced group is
            // fetched in one call.
            var groups = await _activityReportDatabase.EntityReportDatabase.GetGroupsAsync(serverTagTimeline.PublishKey, groupListsByKey.Values.SelectMany(a => a.GroupIds).Distinct().ToArray(), cancellationToken);
            var groupsById = groups.ToDictionary(a => a.GroupId);
            // Each recent tag must have a group list under its combination, and each id in that
            // list must be a fetched group, or the dictionary indexers throw. The color comes from
            // TagUtil.GetColor given the list's own color and its groups' Color and SkipColor, and
            // is prefixed with '#'.
            var recentTagViewModels = recentTags.Select(a => new RecentTagViewModel(
                    TagUtil.GetDisplayNameWithoutLabels(a.Tags), a.Notes, a.ChangeSequence, '#' + TagUtil.GetColor(groupListsByKey[a.TagCombination].Color,
                        groupListsByKey[a.TagCombination].GroupIds.Select(c => groupsById[c]).ToArray(), 
                        d => d.Color, d => d.SkipColor),
                    TagLabels.IsBillable(a.TagCombination)))
                .OrderByDescending(a => a.Order)
                .ToArray();

            return new AddTagViewModel
            {
                RecentTags = recentTagViewModels,
                ServerTags = serverTags,
                BillableLabel = TagLabels.Billable.TrimStart(':'),
            };
        }

        /// <summary>
        /// Loads the tag combination list document, then asks the same service which combinations
        /// in it apply to the current user.
        /// </summary>
        private async Task<string[]> GetServerTagCombinationsAsync(CancellationToken cancellationToken)
        {
            var tagCombinationListDocument = await _tagCombinationListService.GetAsync(cancellationToken);
            return await _tagCombinationListService.GetCurrentUserTagCombinationsAsync(tagCombinationListDocument, cancellationToken);
        }
    }

    public class TagActivityModel
    {
        public int? ActivityId { get; set; }
        public string? TagCombination { get; set; }
        public string? Notes { get; set; }
        public TimeInterval[]? TimeIntervals { get; set; }
        public string? Date { get; set; }
        
        public bool IsBillable { get; set; }
        
        /// <summary>
        /// Rebuilt on every read from TimeIntervals, which must be non-null here or Select throws.
        /// Each entry is whatever CreateValidOrNull returns for that pair of times.
        /// </summary>
        public Shared.Timelines.ChangeLogs.ActivityTimeInterval[]? ActivityTimeIntervals => TimeIntervals!.Select(a =>
            Shared.Timelines.ChangeLogs.ActivityTimeInterval.CreateValidOrNull(a.From, a.To))
            .ToArray();
    }

    public class TimeInterval
    {
        public long FromMilliSeconds { get; set; }
        public long ToMilliSeconds { get; set; }

        /// <summary>
        /// Milliseconds go through JsonHelper.FromJsonDateTime on every access; nothing is cached.
        /// </summary>
        public DateTimeOffset From => (DateTimeOffset) JsonHelper.FromJsonDateTime(FromMilliSeconds);
        public DateTimeOffset To => (DateTimeOffset) JsonHelper.FromJsonDateTime(ToMilliSeconds);
    }

    public class AddTagViewModel
    {
        public RecentTagViewModel[]? RecentTags { get; set; }
        public string[]? ServerTags { get; set; }
        public string? BillableLabel { get; set; }
    }
}
