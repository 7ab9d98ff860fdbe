using System;
using Oblatix.CyveTor.Shared.SystemInformation;

namespace Oblatix.CyveTor.Shared.Timelines
{
    /// <summary>
    /// When the timeline's changes last came in and from which environment.
    /// </summary>
    public class TimelineLastUpdate
    {
        public DateTime UpdatedUtcTime { get; set; }

        public SystemEnvironment Environment { get; set; }
    }
}
