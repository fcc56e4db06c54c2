/*
 * Holds a list of review fields and an AlwaysShow flag. The field list is read from JSON through a
 * custom converter. DeepCopy builds an independent collection by copying each field with its own
 * DeepCopy.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace IBusinessLogic.Entities.Review
{
    public class ReviewCollection
    {
        [JsonProperty("alwaysShow")]
        public bool AlwaysShow { get; set; }

        [JsonConverter(typeof(ReviewCollectionFieldsConverter))]
        [JsonProperty("fields")]
        public List<IReviewField> Fields { get; set; }

        public ReviewCollection()
        {
            Fields = new List<IReviewField>();
        }

        public ReviewCollection DeepCopy()
        {
            ReviewCollection c = new ReviewCollection();
            c.AlwaysShow = AlwaysShow;
            foreach(var field in Fields)
            {
                c.Fields.Add(field.DeepCopy());
            }
            return c;
        }
    }
}
