  /*
   * Builds a group list resource from a reporting group list, resolving each of its group ids
   * through the supplied dictionary to get the groups' keys for the display key and their exported
   * ids.
   */
  using System.Collections.Generic;
using System.Linq;
using Oblatix.CyveTor.Shared.Reporting;
using Oblatix.CyveTor.Shared.Tags;

namespace Oblatix.CyveTor.Server.Resources
{
    public class GroupListResource
    {
        public string GroupListId { get; set; }

        public string DisplayKey { get; set; }

        public string Color { get; set; }

        public string[] GroupIds { get; set; }

        public static GroupListResource? Create(ReportGroupList? groupList, IDictionary<int, ReportGroup> groups)
        {
            // The query is deferred, so the indexer runs only when the sequence is enumerated; an
            // id missing from groups then throws KeyNotFoundException.
            var linkedGroups = groupList?.GroupIds.Select(a => groups[a]);

            return groupList == null
                ? null
                : new GroupListResource
                {
                    GroupListId = groupList.SourceId ?? groupList.GroupListId.ToString(),
                    DisplayKey = TagUtil.GetDisplayKey(groupList.GroupIds.Select(a => groups[a].Key)),
                    Color = groupList.Color,
                    GroupIds = linkedGroups.Select(a => a.SourceId ?? a.GroupId.ToString()).ToArray()
                };
        }
    }
}
