/*
 * Converts objects to and from XML text with XmlSerializer. Deserialization encodes the string as
 * UTF-8 and reads it through an XmlTextReader that does not resolve external resources.
 * Serialization writes to memory without a BOM and decodes the bytes back into a string, and the
 * file variant saves that string.
 */
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace Galvetix.Base.Utils
{
    public static class XmlUtils
    {
        public static T XmlDeserialize<T>(string data)
        {
            T result;
            using (var stringStream = new MemoryStream(StringToUtf8ByteArray(data)))
            using (XmlTextReader xmlReader = new XmlTextReader(stringStream))
            {
                xmlReader.XmlResolver = null;

                XmlSerializer serializer = new XmlSerializer(typeof(T));
                result = (T)(serializer.Deserialize(xmlReader));
            }
            return result;
        }

        private static byte[] StringToUtf8ByteArray(string pXmlString)
        {
            // The parameterless UTF8Encoding emits no BOM, so the bytes hold only the encoded
            // text.
            UTF8Encoding encoding = new UTF8Encoding();
            byte[] byteArray = encoding.GetBytes(pXmlString);
            return byteArray;
        }

        public static string XmlSerialize<T>(T data)
        {
            using (var stringStream = new MemoryStream())
            using (XmlTextWriter xmlWriter = new XmlTextWriter(stringStream, new UTF8Encoding(false)))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(T));
                serializer.Serialize(xmlWriter, data);
                UTF8Encoding encoding = new UTF8Encoding();
                return encoding.GetString(stringStream.ToArray());
            }
        }

        public static void XmlSerializeToFile<T>(T data, string file)
        {
            string s = XmlSerialize(data);
            // Encoding.UTF8 makes WriteAllText prefix the file with a UTF-8 BOM, and an existing
            // file is overwritten.
            File.WriteAllText(file, s, Encoding.UTF8);
        }
    }
}
