/*
 * Turns objects into UTF-8 bytes of JSON text and back using Json.NET, not a binary formatter, so
 * Deserialize expects bytes produced by Serialize.
 */
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

// ReSharper disable once CheckNamespace

namespace Galvetix.Base.Utils
{
    public class BinaryUtils
    {
        /// <summary>
        /// With IgnoreSerializableAttribute false, types marked [Serializable] are written and read
        /// by their fields, private ones included, instead of their public properties.
        /// </summary>
        private static readonly JsonSerializerSettings SerializerSettings = new JsonSerializerSettings
        {
            ContractResolver = new DefaultContractResolver { IgnoreSerializableAttribute = false }
        };

        /// <summary>
        /// Deserialize an object (Binary)
        /// </summary>
        public static T Deserialize<T>(byte[] byteArray)
        {
            var json = Encoding.UTF8.GetString(byteArray);
            return JsonConvert.DeserializeObject<T>(json, SerializerSettings);
        }

        /// <summary>
        /// Serialize an object (Binary)
        /// </summary>
        public static byte[] Serialize<T>(T data)
        {
            var json = JsonConvert.SerializeObject(data, SerializerSettings);
            return Encoding.UTF8.GetBytes(json);
        }
    }
}
