using System;
using System.Linq;
using IBusinessLogic.Entities.FileSystemInfo;
using Newtonsoft.Json;
using Resources.Types;

namespace IBusinessLogic.Entities.Filter
{
    /// <summary>
    /// Passes or rejects files by their extension: with EQUALS only the listed extensions pass,
    /// with NOT_EQUALS they are left out. Folders are not judged by this rule.
    /// </summary>
    public class FilterRuleExtension : IFilterRule
    {
        [JsonProperty("extensions")]
        public string[] Extensions { get; set; } = new string[0];

        [JsonIgnore]
        public string FilterRule
        {
            get { return string.Join(";", Extensions); }
            set { Extensions = (value ?? string.Empty).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries); }
        }

        [JsonProperty("operator")]
        public FilterRuleOperator Operator { get; set; }

        [JsonProperty("comparisonType")]
        [JsonConverter(typeof(EnumToEnumDescriptionConverter))]
        public FilterRuleComparisonType ComparisonType { get; set; }

        [JsonIgnore]
        public IFilterRule LinkedFilterRule { get; set; }

        public bool? Passes(FileSystemInformation fileSystemInformation)
        {
            FileInformation file = fileSystemInformation as FileInformation;
            if (file == null)
            {
                return null;
            }

            bool listed = Extensions.Any(extension => ("." + extension.TrimStart('.')).Equals(file.Extension, StringComparison.InvariantCultureIgnoreCase));

            switch (ComparisonType)
            {
                case FilterRuleComparisonType.EQUALS:
                    return listed;
                case FilterRuleComparisonType.NOT_EQUALS:
                    return !listed;
                default:
                    return null;
            }
        }

        public IFilterRule DeepCopy()
        {
            return new FilterRuleExtension
            {
                Extensions = Extensions.ToArray(),
                Operator = Operator,
                ComparisonType = ComparisonType,
                LinkedFilterRule = LinkedFilterRule?.DeepCopy()
            };
        }
    }
}
