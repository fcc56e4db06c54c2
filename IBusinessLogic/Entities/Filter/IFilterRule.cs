/*
 * Declares one filter rule: a rule text, an operator, a comparison type and an optional linked
 * rule, tested against file system information and copied deeply.
 */
using IBusinessLogic.Entities.FileSystemInfo;
using Resources.Types;

namespace IBusinessLogic.Entities.Filter
{
    public interface IFilterRule
    {
        string            FilterRule           { get; set; }
        FilterRuleOperator    Operator             { get; set; }
        FilterRuleComparisonType ComparisonType       { get; set; }
        IFilterRule      LinkedFilterRule     { get; set; }

        bool? Passes(FileSystemInformation fileSystemInformation);

        IFilterRule DeepCopy();
    }
}
