/*
 * Static helpers that turn a value into XML text and back with XmlSerializer for the type T, and
 * turn bytes into lowercase hex.
 */
using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace Common.Infrastructure.Common
{
    public static class EncodingHelper
    {
        public static string ToXmlString<T>(T value)
        {
            using (var writer = new StringWriter())
            {
                new XmlSerializer(typeof(T)).Serialize(writer, value);
                return writer.ToString();
            }
        }

        /// <summary>
        /// The deserialized object overwrites the caller's variable through ref.
        /// </summary>
        public static void FromXmlString<T>(ref T value, string xml)
        {
            using (var reader = new StringReader(xml))
            {
                value = (T)new XmlSerializer(typeof(T)).Deserialize(reader);
            }
        }

        /// <summary>
        /// Each byte becomes two lowercase hex digits, so {0x0A, 0xFF} gives "0aff", and the
        /// builder's capacity is exactly that length.
        /// </summary>
        public static string ByteArrayToString(byte[] bytes)
        {
            var result = new StringBuilder(bytes.Length * 2);
            foreach (var value in bytes)
            {
                result.Append(value.ToString("x2"));
            }
            return result.ToString();
        }
    }
}
