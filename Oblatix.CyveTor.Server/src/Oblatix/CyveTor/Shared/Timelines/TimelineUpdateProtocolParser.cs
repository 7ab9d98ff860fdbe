/*
 * Converts TimelineUpdateProtocol to and from its stored text: Format writes the member name, and
 * Parse reads it back ignoring case, so "activities" gives Activities.
 */
using System;

namespace Oblatix.CyveTor.Shared.Timelines
{
    public static class TimelineUpdateProtocolParser
    {
        public static string Format(TimelineUpdateProtocol updateProtocol) => updateProtocol.ToString();

        /// <summary>
        /// A missing value reads as Changes.
        /// </summary>
        public static TimelineUpdateProtocol Parse(string value) =>
            value == null ? TimelineUpdateProtocol.Changes : Enum.Parse<TimelineUpdateProtocol>(value, true);
    }
}
