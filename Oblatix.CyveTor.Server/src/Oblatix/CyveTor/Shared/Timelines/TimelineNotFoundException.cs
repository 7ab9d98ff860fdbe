/*
 * Thrown when no stored timeline has the given key; the message quotes that key.
 */
using System;

namespace Oblatix.CyveTor.Shared.Timelines
{
    public class TimelineNotFoundException : Exception
    {
        public TimelineNotFoundException(string timelineKey) : base($"Timeline '{timelineKey}' does not exist.")
        {
        }
    }
}
