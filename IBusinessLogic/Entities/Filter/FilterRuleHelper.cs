using System.Linq;
using IBusinessLogic.Entities.FileSystemInfo;
using Resources.Types;

namespace IBusinessLogic.Entities.Filter
{
    /// <summary>
    /// Applies a workflow's filter rules to a file or folder.
    /// </summary>
    public static class FilterRuleHelper
    {
        /// <summary>
        /// An item passes when no rule rejects it. A rule with a linked rule is combined with it
        /// by its operator (OR: either passes; otherwise both). Rules that do not judge the item
        /// are left out.
        /// </summary>
        public static bool Pass(IFilterRule[] filterRules, FileSystemInformation fileSystemInformation)
        {
            if (filterRules == null)
            {
                return true;
            }

            return filterRules.All(rule => Passes(rule, fileSystemInformation) != false);
        }

        private static bool? Passes(IFilterRule rule, FileSystemInformation fileSystemInformation)
        {
            bool? result = rule.Passes(fileSystemInformation);

            if (rule.LinkedFilterRule == null)
            {
                return result;
            }

            bool? linked = Passes(rule.LinkedFilterRule, fileSystemInformation);

            if (result == null || linked == null)
            {
                return result ?? linked;
            }

            return rule.Operator == FilterRuleOperator.OR ? result.Value || linked.Value : result.Value && linked.Value;
        }
    }
}
