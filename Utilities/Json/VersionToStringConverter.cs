using System;
using Newtonsoft.Json;

namespace Utilities.Json
{
    /// <summary>
    /// Writes a Version as its string ("20.3.1.5") and reads it back; null stays null.
    /// </summary>
    public class VersionToStringConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(Version);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            string value = reader.Value?.ToString();

            return string.IsNullOrEmpty(value) ? null : new Version(value);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteValue(value?.ToString());
        }
    }
}
