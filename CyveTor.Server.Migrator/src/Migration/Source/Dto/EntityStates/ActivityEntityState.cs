/*
 * Holds the legacy state of an activity: its time span and an optional group list id.
 */
using System;

namespace CyveTor.Server.Migrator.Migration.Source.Dto.EntityStates
{
    public class ActivityEntityState
    {
        public DateTime StartTime { get; set; }

        public DateTime EndTime { get; set; }

        public int? GroupListId { get; set; }
    }
}
