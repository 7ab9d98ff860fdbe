/*
 * Data shape for tag values: a name, free-text notes and an optional time interval.
 */
namespace Oblatix.CyveTor.Server.Resources.V3
{
    public class V3TagValuesResource
    {
        public string Name { get; set; }

        public string Notes { get; set; }

        public V3TimeIntervalResource TimeInterval { get; set; }
    }
}
