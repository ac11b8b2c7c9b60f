/*
 * Lets Json.NET store byte arrays as text. Writing always emits the AsHexString form, while
 * reading accepts either Base64 or whatever FromHexString parses.
 */
namespace DRATEVEX.Converters.JsonConverters
{
    using Extensions.Strings;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using System;

    public sealed class HexStringJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return typeof(byte[]).Equals(objectType);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteValue(((byte[])value).AsHexString());
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var jt = JToken.Load(reader);
            var value = jt.Value<string>();
            // A JSON null token gives a null string, so the array reads back as null.
            if (value == null)
            {
                return null;
            }
            else if (value.EndsWith("=="))
            {
                // Only text ending in "==" is taken as Base64; a 16-byte array, for example,
                // encodes to 24 characters ending in that padding.
                return Convert.FromBase64String(value);
            }
            else
            {
                return value.FromHexString();
            }
        }
    }
}
