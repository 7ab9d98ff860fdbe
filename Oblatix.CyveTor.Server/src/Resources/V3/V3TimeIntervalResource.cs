/*
 * Describes an interval as an optional start time and an integer Duration, which is not nullable
 * and so defaults to zero.
 */
using System;

namespace Oblatix.CyveTor.Server.Resources.V3
{
    public class V3TimeIntervalResource
    {
        public DateTimeOffset? Start { get; set; }

        public int Duration { get; set; }
    }
}
