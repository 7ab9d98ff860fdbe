using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace Oblatix.CyveTor.Shared.Xml
{
    /// <summary>
    /// XML text of an object, through XmlSerializer; its declaration says UTF-8, the encoding its
    /// callers write it in.
    /// </summary>
    public class MemoryXmlSerializer<T>
    {
        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(T));

        public string Serialize(T value)
        {
            using var writer = new Utf8StringWriter();
            Serializer.Serialize(writer, value);
            return writer.ToString();
        }

        private class Utf8StringWriter : StringWriter
        {
            public override Encoding Encoding => Encoding.UTF8;
        }
    }
}
