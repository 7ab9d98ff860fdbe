/*
 * Turns a report group type, team and user ids into a CommonReportQuery of timeline schema names
 * and owner ids, then reads the matching timelines' activities as ReportActivity rows. Callers
 * such as TopGroupsReportService build a query here and pass it back to GetActivitiesAsync.
 * GetActiveTimeReportGroupTypes maps the work-time active time source setting to the group types
 * whose timelines give active time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CyveTor.Server.Migrator.Migration.Target.Schemas;
using Oblatix.CyveTor.Server.Settings;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Reporting;
using Oblatix.CyveTor.Shared.Reporting.CommonQueries;
using Oblatix.CyveTor.Shared.Reporting.ReportQueries.LastActiveTime;
using Oblatix.CyveTor.Shared.Teams;

namespace Oblatix.CyveTor.Server.Handlers.WebSite.Analytics
{
    /// <summary>
    /// Picks the timelines of a report (by report group type, team and users) and reads their
    /// activities from the activity report.
    /// </summary>
    public class AnalyticsService
    {
        private readonly ReportService _reportService;
        private readonly TeamDatabase _teamDatabase;
        private readonly GlobalAppSettings _globalAppSettings;

        public AnalyticsService(ReportService reportService, TeamDatabase teamDatabase, GlobalAppSettings globalAppSettings)
        {
            _reportService = reportService;
            _teamDatabase = teamDatabase;
            _globalAppSettings = globalAppSettings;
        }

        public Task<CommonReportQuery> CreateReportQueryAsync(int reportGroupType, int? teamId, string[] userIds, CancellationToken cancellationToken) =>
            CreateReportQueryAsync(new[] { reportGroupType }, teamId, userIds, cancellationToken, true);

        /// <summary>
        /// The users are the team's members, narrowed to userIds when filterByUserIds is set.
        /// </summary>
        public async Task<CommonReportQuery> CreateReportQueryAsync(int[] reportGroupTypes, int? teamId, string[] userIds, CancellationToken cancellationToken, bool filterByUserIds)
        {
            // A null user list puts no limit on owners. An unknown team gives an empty list, which
            // matches no timeline.
            IEnumerable<int> users = null;
            if (teamId != null)
                users = (await _teamDatabase.GetAsync(teamId.Value, cancellationToken).ConfigureAwait(false))?.Members.Select(a => a.UserId) ?? new int[0];
            // Without a team, userIds become the list, and int.Parse throws on non-numeric ids.
            // With a team, only members whose id string is in userIds remain. For example, members
            // {1,2,3} and userIds ["2","5"] give {2}.
            if (filterByUserIds && userIds != null && userIds.Length > 0)
                users = (users ?? userIds.Select(int.Parse)).Where(a => userIds.Contains(a.ToString()));
            // Category maps to two schemas, so Distinct drops repeats when several group types
            // share one.
            return new CommonReportQuery(reportGroupTypes.SelectMany(GetSchemaNames).Distinct().ToArray(), users?.ToArray());
        }

        /// <summary>
        /// The timelines that active time is read from, as the work-time setting chooses.
        /// </summary>
        public int[] GetActiveTimeReportGroupTypes() => _globalAppSettings.GetSnapshot().GetWorkTimeActiveTime().Source switch
        {
            ActiveTimeSource.ComputerUsage => new[] { ReportGroupType.ComputerUsage },
            ActiveTimeSource.Tag => new[] { ReportGroupType.Tag },
            _ => new[] { ReportGroupType.ComputerUsage, ReportGroupType.Tag }
        };

        public GetLastActiveTimeQuery CreateGetLastActiveTimeQuery(GroupByUnit groupBy, CommonReportQuery query) => new GetLastActiveTimeQuery(groupBy, query);

        /// <summary>
        /// The activities of the query's timelines cut to the range; of computer usage only the
        /// active ones.
        /// </summary>
        public async Task<ReportActivity[]> GetActivitiesAsync(CommonReportQuery query, DateTime from, DateTime to, CancellationToken cancellationToken)
        {
            // A query with UserIds null takes timelines of every owner.
            var timelines = await _reportService.GetTimelinesAsync(a => query.SchemaNames.Contains(a.Schema.Type.Name) && (query.UserIds == null || query.UserIds.Contains(a.OwnerId)), cancellationToken).ConfigureAwait(false);
            return timelines.SelectMany(t => t.Get("activity").Select(a =>
                {
                    // A null groupListId is looked up as 0. A missing group list gives no groups,
                    // and missing groups are dropped.
                    var groups = (t.Get("groupList", a.Get<int?>("groupListId") ?? 0)?.Get<int[]>("groupIds") ?? new int[0]).Select(g => t.Get("group", g)).Where(g => g != null).ToArray();
                    var start = a.Get<DateTime>("startTime");
                    var end = a.Get<DateTime>("endTime");
                    // Times are clipped to the range. For example, 22:00–02:00 with the range
                    // ending at midnight becomes 22:00–00:00. Activities wholly outside the range
                    // then have End ≤ Start and are dropped below, as are computer usage
                    // activities without an "Active" key. The category is the first non-null group
                    // category, otherwise "Uncategorized".
                    return new ReportActivity(t.Timeline.OwnerId, start < from ? from : start, end > to ? to : end,
                        string.Join(", ", groups.Select(g => g.Get<string>("key"))), groups.Select(g => g.Get<string>("category")).FirstOrDefault(c => c != null) ?? "Uncategorized");
                })
                .Where(a => a.End > a.Start && (t.Timeline.Schema.Type.Name != TimelineTypeNames.ComputerUsage || a.Key.Split(", ").Contains("Active", StringComparer.OrdinalIgnoreCase))))
                .ToArray();
        }

        /// <summary>
        /// Tag and any unlisted type fall through to the Tags schema.
        /// </summary>
        private static string[] GetSchemaNames(int reportGroupType) => reportGroupType switch
        {
            ReportGroupType.ComputerUsage => new[] { TimelineTypeNames.ComputerUsage },
            ReportGroupType.Application => new[] { TimelineTypeNames.Applications },
            ReportGroupType.Website => new[] { TimelineTypeNames.Documents },
            ReportGroupType.Category => new[] { TimelineTypeNames.Applications, TimelineTypeNames.Documents },
            _ => new[] { TimelineTypeNames.Tags }
        };
    }
}
