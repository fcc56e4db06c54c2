using System.Linq;
using IBusinessLogic.Entities.Filter;
using Newtonsoft.Json;
using Resources.Types;

namespace Utilities.FileSystem.FilterPattern
{
    /// <summary>
    /// Turns the stored filter rules (setting Filter/Rules) into rules and back into extension lists.
    /// </summary>
    public static class FilterPatternHelper
    {
        /// <summary>
        /// The stored JSON array of extension rules; an empty text gives no rules.
        /// </summary>
        public static IFilterRule[] JsonToFilterRules(this string json)
        {
            if (string.IsNullOrWhiteSpace(json))
            {
                return new IFilterRule[0];
            }

            return JsonConvert.DeserializeObject<FilterRuleExtension[]>(json);
        }

        /// <summary>
        /// The extensions the rules leave out.
        /// </summary>
        public static string[] ToExtensionsArray(this IFilterRule[] filterRules)
        {
            return filterRules.OfType<FilterRuleExtension>()
                .Where(rule => rule.ComparisonType == FilterRuleComparisonType.NOT_EQUALS)
                .SelectMany(rule => rule.Extensions)
                .ToArray();
        }
    }
}
