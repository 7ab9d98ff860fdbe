/*
 * Copies a timeline property's name and value into an API resource. Create returns null for a null
 * property, so it can serve directly as a Select projection.
 */
using Oblatix.CyveTor.Shared.Timelines;

namespace Oblatix.CyveTor.Server.Resources.V3
{
    public class V3TimelinePropertyResource
    {
        public static V3TimelinePropertyResource Create(TimelineProperty timelineProperty) =>
            timelineProperty == null
                ? null
                : new V3TimelinePropertyResource
                {
                    Name = timelineProperty.Name,
                    Value = timelineProperty.Value
                };

        public string Name { get; set; }

        public string Value { get; set; }
    }
}
