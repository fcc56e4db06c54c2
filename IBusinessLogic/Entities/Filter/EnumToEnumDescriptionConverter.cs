/*
 * Converts enum values to and from their description text during JSON serialization. Reading
 * compares the incoming string, ignoring case, with the descriptions of FilterRuleComparisonType
 * first and then of FilterRuleOperator, so a description shared by both resolves to the comparison
 * type. Writing finds the enum field whose name equals the value's name and emits its Description
 * attribute text, or the bare field name when it has no such attribute.
 */
using System;
using System.ComponentModel;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Resources.Types;
using Utilities.Enums;

namespace IBusinessLogic.Entities.Filter
{
    public class EnumToEnumDescriptionConverter : StringEnumConverter
    {
        public override object ReadJson(
            JsonReader reader,
            Type objectType,
            object existingValue,
            JsonSerializer serializer
            )
        {
            String value = reader.Value as string;
            foreach (String name in Enum.GetNames(typeof (FilterRuleComparisonType)))
            {
                FilterRuleComparisonType comparisonType =
                    (FilterRuleComparisonType) Enum.Parse(typeof (FilterRuleComparisonType), name);
                if (comparisonType.GetEnumDescription().Equals(value, StringComparison.InvariantCultureIgnoreCase))
                {
                    return comparisonType;
                }
            }

            foreach (String name in Enum.GetNames(typeof(FilterRuleOperator)))
            {
                FilterRuleOperator ruleOperator =
                    (FilterRuleOperator)Enum.Parse(typeof(FilterRuleOperator), name);
                if (ruleOperator.GetEnumDescription().Equals(value, StringComparison.InvariantCultureIgnoreCase))
                {
                    return ruleOperator;
                }
            }

            // Reached when no description of either enum matches, which includes a token that is
            // not a string, since value is then null.
            return null;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            Type type = value.GetType();
            if (type.IsEnum)
            {
                foreach (var field in type.GetFields())
                {
                    if (field.Name != value.ToString())
                        continue;
                    var attribute = Attribute.GetCustomAttribute(field,
                        typeof(DescriptionAttribute)) as DescriptionAttribute;
                    writer.WriteValue(attribute != null
                        ? attribute.Description
                        : field.Name);
                    return;
                }
            }
            else
            {
                // Non-enum values are rejected outright.
                throw new InvalidOperationException("Only type Enum is supported");
            }

            // Reached only for an enum value whose ToString matches no field name, such as an
            // undefined numeric value.
            throw new ArgumentException("Enum not found");
        }
    }
}
