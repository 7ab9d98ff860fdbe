using System.IO;
using System.Xml.Serialization;

namespace Oblatix.CyveTor.Shared.Xml
{
    /// <summary>
    /// XML text of an object, through XmlSerializer.
    /// </summary>
    public class MemoryXmlSerializer<T>
    {
        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(T));

        public string Serialize(T value)
        {
            using var writer = new StringWriter();
            Serializer.Serialize(writer, value);
            return writer.ToString();
        }
    }
}
