/*
 * Wraps Newtonsoft.Json for converting objects to and from strings. Both directions build a new
 * serializer, add the caller's converters and ignore reference loops. Serialization uses single
 * quotes by default, which the Newtonsoft reader accepts when reading them back. The nested
 * converter fills objects whose JSON keys differ from property names only by punctuation or letter
 * case.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace Galvetix.Base.Utils
{
    public static class JsonUtils
    {
        public static string JsonSerializer(
            object data,
            IEnumerable<JsonConverter> converters = null,
            char quoteChar = '\'')
        {
            JsonSerializer serializer = new JsonSerializer();

            if (converters != null)
            {
                foreach (JsonConverter converter in converters)
                {
                    serializer.Converters.Add(converter);
                }
            }

            // Ignore leaves out a property whose value refers back to an object already being
            // written, instead of throwing.
            serializer.ReferenceLoopHandling = ReferenceLoopHandling.Ignore;

            StringWriter sw = new StringWriter();
            JsonTextWriter jsonTextWriter = new JsonTextWriter(sw) { QuoteChar = quoteChar };

            serializer.Serialize(jsonTextWriter, data);

            string strJson = sw.GetStringBuilder().ToString();
            return strJson;
        }

        public static T JsonDeserialize<T>(
            string jsonString,
            IEnumerable<JsonConverter> converters = null)
        {
            JsonSerializer serializer = new JsonSerializer();

            if (converters != null)
            {
                foreach (JsonConverter converter in converters)
                {
                    serializer.Converters.Add(converter);
                }
            }

            serializer.ReferenceLoopHandling = ReferenceLoopHandling.Ignore;

            StringReader sr = new StringReader(jsonString);
            JsonTextReader jsonTextWriter = new JsonTextReader(sr);

            T t = serializer.Deserialize<T>(jsonTextWriter);

            return t;
        }

        public class JsonPropertyNameMatchingConverter : JsonConverter
        {

            public override bool CanConvert(Type objectType)
            {
                // Applies to every class type except string and collections, when added to a serializer.
                return objectType.IsClass && objectType != typeof(string)
                    && !typeof(System.Collections.IEnumerable).IsAssignableFrom(objectType);
            }
            /// <summary>
            /// Returning false makes Newtonsoft use its default writing for these types, so
            /// WriteJson is never reached through the serializer.
            /// </summary>
            public override bool CanWrite { get { return false; } }

            /// <summary>
            /// The target type needs a public parameterless constructor, otherwise an exception is
            /// thrown. Properties with no matching key keep their constructor defaults. Values are
            /// converted with the same serializer, so nested class properties also pass through
            /// this converter when it is registered.
            /// </summary>
            public override Object ReadJson(JsonReader reader, Type objectType, Object existingValue, JsonSerializer serializer)
            {
                if (reader.TokenType == JsonToken.Null)
                    return null;
                var constructorInfo = objectType.GetConstructor(System.Type.EmptyTypes);
                if(constructorInfo!=null)
                {
                    var returnVal = constructorInfo.Invoke(null);
                    var propertyInfos = objectType.GetProperties();
                    // JObject.Load expects the reader to be at the start of an object, so a JSON
                    // array or a scalar value throws here.
                    var json = Newtonsoft.Json.Linq.JObject.Load(reader);
                    foreach (var prop in json.Properties())
                    {
                        // Removing non-alphanumeric characters makes a key like "first_name"
                        // become "firstname", which matches a writable property FirstName ignoring
                        // case. Keys with no match are skipped.
                        var name = System.Text.RegularExpressions.Regex.Replace(prop.Name, "[^A-Za-z0-9]+", "");
                        var pi = System.Linq.Enumerable.FirstOrDefault(propertyInfos,
                            c => c.CanWrite && String.Equals(c.Name, name, System.StringComparison.OrdinalIgnoreCase));
                        if(pi!=null)
                        pi.SetValue(returnVal, prop.Value.ToObject(pi.PropertyType, serializer));
                    }
                    return returnVal;
                }
                throw new Exception("constructorInfo is null");
            }

            public override void WriteJson(JsonWriter writer, Object value, JsonSerializer serializer)
            {
                throw new NotSupportedException();
            }
        }
    }
}
