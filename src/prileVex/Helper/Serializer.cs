/*
 * Turns XML strings into T. The XmlSerializer is kept in a static field, so each closed type such
 * as Serializer<PageRequest> builds its serializer once and reuses it on every call.
 */
using System.IO;
using System.Xml.Serialization;

namespace prileVex.Helper
{
    /// <summary>
    /// XML反序列化
    /// </summary>
    static class Serializer<T>
    {
        private static readonly XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));

        public static T DeserializeFromXml(string xml)
        {
            using (StringReader reader = new StringReader(xml))
            {
                // The serializer expects the root element that XmlSerializer derives for T, and it
                // throws InvalidOperationException on XML it cannot map.
                return (T)xmlSerializer.Deserialize(reader);
            }
        }
    }
}
