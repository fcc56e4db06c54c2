/*
 * Turns name-value pairs into a JSON sidecar. Each key becomes an entry under metadata_values,
 * holding a field_values array with one object whose value is the string.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System;

namespace ExecutionLogic.Sidecar {
    [Serializable]
    public class SidecarIconik
    {
        /*
         * fields
         */
        [JsonProperty("metadata_values")]
        Dictionary<string, MetadataField> MetadataFields;

        /*
         * ctors
         */

        public SidecarIconik(Dictionary<string, string> iconikParameters)
        {
            // Keys come from a dictionary, so Add never sees a duplicate. Empty input serializes
            // to an empty metadata_values object.
            MetadataFields = new Dictionary<string, MetadataField>();
            foreach (KeyValuePair<string, string> p in iconikParameters)
                MetadataFields.Add(p.Key, new MetadataField { MetadataValues = new MetadataValue[] { new MetadataValue(p.Value) } });
        }

        /*
         * overrides
         */
        public override string ToString()
        {
            // The private field is included because of its JsonProperty attribute. For example,
            // {"scene":"12"} becomes
            // {"metadata_values":{"scene":{"field_values":[{"value":"12"}]}}}.
            return JsonConvert.SerializeObject(this, Formatting.Indented);
        }

        /*
        * classes for JSON serialization
        */
        class MetadataField
        {
            [JsonProperty("field_values")]
            public MetadataValue[] MetadataValues { get; set; }
        }
        class MetadataValue
        {
            [JsonProperty("value")]
            public string Value { get; set; }
            public MetadataValue(string value)
            {
                Value = value;
            }
        }
    }
}
