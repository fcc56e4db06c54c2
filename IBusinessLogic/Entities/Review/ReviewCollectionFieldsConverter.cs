/*
 * Reads a JSON array of review fields into a List<IReviewField>, choosing the concrete field class
 * from each object's "type" property, and writes values back through the serializer unchanged.
 * Both directions log and swallow exceptions, so a bad array reads as null and a failed write can
 * leave partial output.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace IBusinessLogic.Entities.Review
{
    public class ReviewCollectionFieldsConverter : JsonConverter
    {
        private static readonly log4net.ILog m_Logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public override bool CanConvert(Type objectType)
        {
            return typeof(ReviewFieldBase).IsAssignableFrom(objectType);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            try
            {
                var list = new List<IReviewField>();
                foreach (JObject jObject in JArray.Load(reader).Children<JObject>())
                {
                    // The match ignores case, so "DateTime" and "datetime" both work. Objects with
                    // an unlisted type are skipped silently, but an object with no type property
                    // throws, and the catch then turns the whole array into null.
                    string type = jObject.Property("type").Value.ToString().ToLowerInvariant();
                    if (type.Equals("string"))
                        list.Add(jObject.ToObject<ReviewFieldString>());
                    else if (type.Equals("bool"))
                        list.Add(jObject.ToObject<ReviewFieldBoolean>());
                    else if (type.Equals("int"))
                        list.Add(jObject.ToObject<ReviewFieldInteger>());
                    else if (type.Equals("datetime"))
                        list.Add(jObject.ToObject<ReviewFieldDateTime>());
                    else if (type.Equals("hidden"))
                        list.Add(jObject.ToObject<ReviewFieldHidden>());
                }

                return list;
            }
            catch (Exception e)
            {
                m_Logger.Error("Exception occured in ReadJson. Message: " + e.Message);
                // On any failure callers get null, not an empty list.
                return null;
            }
        }
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            try
            {
                serializer.Serialize(writer, value);
            }
            catch (Exception e)
            {
                m_Logger.Error("Exception occured in WriteJson. Message: " + e.Message);
            }
        }
    }
}
