/*
 * Extension methods that turn a ReviewCollection into JSON and back, check whether any field still
 * needs input, and flatten a collection into a header-to-value dictionary. Failures are logged and
 * replaced by fallback values (an empty string or a new empty collection) instead of being thrown,
 * so callers get a usable result but cannot tell an error from empty input.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace IBusinessLogic.Entities.Review
{
    public static class ReviewHelper
    {
        private static readonly log4net.ILog m_Logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Converts review parameter collection into JSON string
        /// </summary>
        /// <param name="reviewCollection">Collection to be converted</param>
        /// <returns>JSON representation of collection else <see cref="string.Empty"/></returns>
        public static string ReviewCollectionToJson(this ReviewCollection reviewCollection)
        {
            try
            {

                // Null-valued properties are left out of the output.
                JsonSerializerSettings jss = new JsonSerializerSettings() { NullValueHandling = NullValueHandling.Ignore };
                return Newtonsoft.Json.JsonConvert.SerializeObject(reviewCollection, jss);
            }
            catch (System.Exception e)
            {
                m_Logger.Error("Exception occured in ReviewCollectionToJson. Message: " + e.Message);
                return string.Empty;
            }

        }

        /// <summary>
        /// Deserialize JSON string to review parameter collection
        /// </summary>
        /// <param name="json">String to be deserialized</param>
        /// <returns></returns>
        public static ReviewCollection JsonToReviewCollection(this string json)
        {
            try
            {
                // Null or empty input gives an empty collection, the same result as a parse
                // failure below.
                if (!string.IsNullOrEmpty(json))
                {
                    return Newtonsoft.Json.JsonConvert.DeserializeObject<ReviewCollection>(json);
                }
                else
                {
                    return new ReviewCollection();
                }
            }
            catch (System.Exception e)
            {
                m_Logger.Error("Exception occured in JsonToReviewCollection. Message: " + e.Message);
                return new ReviewCollection();
            }
        }

        public static bool RequireInput(this List<IReviewField> fields)
        {
            // Returns false for an empty list; a null list throws, because Any rejects a null
            // source.
            return fields.Any(field => field.InputRequired);
        }

        /// <summary>
        /// Convert collecion into name-value dictionary
        /// </summary>
        /// <param name="reviewCollection"></param>
        /// <returns>Dictionary</returns>
        public static Dictionary<string, string> ReviewCollectionToDictionary(this ReviewCollection reviewCollection)
        {
            // A null collection gives null rather than an empty dictionary.
            if (reviewCollection == null)
            {
                return null;
            }
            else
            {
                Dictionary<string, string> review = new Dictionary<string, string>();
                reviewCollection.Fields.ForEach(rvf =>
                {
                    // A date-time field adds up to two entries under the fixed keys "Date" and
                    // "Time", formatted with "date" or "time", instead of one entry under its
                    // header.
                    if (rvf is ReviewFieldDateTime)
                    {
                        var dtField = rvf as ReviewFieldDateTime;

                        if (dtField.DateEnabled)
                        {
                            // Dictionary.Add throws on a duplicate key, so a second date-time
                            // field, or a "Date" key already added by another field, is dropped
                            // here; exceptions from ValueToString are swallowed the same way.
                            try
                            {
                                review.Add("Date", rvf.ValueToString("date"));
                            }
                            catch { }
                        }

                        if ((rvf as ReviewFieldDateTime).TimeEnabled)
                        {
                            try
                            {
                                review.Add("Time", rvf.ValueToString("time"));
                            }
                            catch { }
                        }
                    }
                    else
                    {
                        try
                        {
                            // The first field with a given header wins; a null header throws and
                            // that field is skipped.
                            review.Add(rvf.Header, rvf.ValueToString());
                        }
                        catch { }
                    }
                });

                return review;
            }
        }
    }
}
