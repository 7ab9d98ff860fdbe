/*
 * Request data pairing an expected last change id string with a set of tag values; it has no
 * behavior of its own.
 */
namespace Oblatix.CyveTor.Server.Resources.V3
{
    public class V3TagActivitySaveResource
    {
        public string ExpectedLastChangeId { get; set; }

        public V3TagValuesResource Values { get; set; }
    }
}
