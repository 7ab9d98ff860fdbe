/*
 * Wraps an array of timeline environments as a list resource, in input order. Each entry goes
 * through V3EnvironmentGetResource.Create with the same URI provider, so each one carries its own
 * self link.
 */
using System.Linq;
using Oblatix.CyveTor.Server.Links;
using Oblatix.CyveTor.Shared.Timelines.Diagnostics;

namespace Oblatix.CyveTor.Server.Resources.V3
{
    public class V3EnvironmentsResource
    {
        public static V3EnvironmentsResource Create(IUris uris, TimelineEnvironment[] timelineEnvironments) => new V3EnvironmentsResource
        {
            Environments = timelineEnvironments.Select(a => V3EnvironmentGetResource.Create(uris, a)).ToArray()
        };

        public V3EnvironmentGetResource[] Environments { get; set; }
    }
}
