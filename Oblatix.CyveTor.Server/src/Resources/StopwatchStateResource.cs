using System;

namespace Oblatix.CyveTor.Server.Resources
{
    /// <summary>
    /// A client's stopwatch: whether it runs, since when, and the tag combination it runs for.
    /// </summary>
    public class StopwatchStateResource
    {
        public bool IsRunning { get; set; }

        public DateTimeOffset? StartTime { get; set; }

        public string TagCombination { get; set; }
    }
}
