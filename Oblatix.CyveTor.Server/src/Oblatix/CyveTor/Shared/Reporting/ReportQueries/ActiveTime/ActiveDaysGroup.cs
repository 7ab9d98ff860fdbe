using System;

namespace Oblatix.CyveTor.Shared.Reporting.ReportQueries.ActiveTime
{
    /// <summary>
    /// A group's active days and the work days of the range without activity.
    /// </summary>
    public class ActiveDaysGroup
    {
        public string GroupId { get; }

        public string GroupName { get; }

        public GetActiveTimeDay[] ActiveDays { get; }

        public DateTime[] AbsentDays { get; }

        public ActiveDaysGroup(string groupId, string groupName, GetActiveTimeDay[] activeDays, DateTime[] absentDays)
        {
            GroupId = groupId;
            GroupName = groupName;
            ActiveDays = activeDays;
            AbsentDays = absentDays;
        }
    }
}
