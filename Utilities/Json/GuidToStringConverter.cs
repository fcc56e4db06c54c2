using System;
using Newtonsoft.Json;

namespace Utilities.Json
{
    /// <summary>
    /// Writes a Guid as its string form ("d2719b2e-..."), and reads it back; an empty value reads as
    /// Guid.Empty.
    /// </summary>
    public class GuidToStringConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(Guid);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            string value = reader.Value?.ToString();

            return string.IsNullOrEmpty(value) ? Guid.Empty : Guid.Parse(value);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteValue(((Guid)value).ToString());
        }
    }
}
