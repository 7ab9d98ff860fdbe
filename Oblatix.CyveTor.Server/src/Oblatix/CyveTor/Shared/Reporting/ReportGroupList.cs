using System.Linq;
using Oblatix.CyveTor.Shared.Tags;

namespace Oblatix.CyveTor.Shared.Reporting
{
    /// <summary>
    /// A "groupList" entity: the groups an activity is in; its key is their keys joined as a tag
    /// combination.
    /// </summary>
    public class ReportGroupList
    {
        public int GroupListId { get; }

        public string SourceId { get; }

        public string Key { get; }

        public string Color { get; }

        public int[] GroupIds { get; }

        public ReportGroupList(ReportEntity entity, ReportTimeline timeline)
        {
            GroupListId = entity.EntityId;
            SourceId = entity.Get<string>("sourceId");
            Color = entity.Get<string>("color");
            GroupIds = entity.Get<int[]>("groupIds") ?? new int[0];
            Key = TagUtil.GetDisplayKey(GroupIds.Select(a => timeline.Get("group", a)?.Get<string>("key")).Where(a => a != null));
        }
    }
}
