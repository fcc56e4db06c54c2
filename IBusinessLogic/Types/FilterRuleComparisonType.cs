using System.ComponentModel;

namespace IBusinessLogic.Types
{
    /**
     * The type of the comparison. This defines how to compare the fileproperty
     * with the defined value in the rule.
     */
    public enum FilterRuleComparisonType
    {
        [Description("")]
        NONE,
        [Description("==")]
        EQUALS,
        [Description("!=")]
        NOT_EQUALS,
        [Description("<")]
        LESS_THAN,
        [Description("<=")]
        LESSER_EQUAL,
        [Description(">")]
        GREATER_THAN,
        [Description(">=")]
        GREATER_EQUAL,
        [Description("startswith")]
        STARTSWITH,
        [Description("!startswith")]
        NOT_STARTSWITH,
        [Description("endswith")]
        ENDSWITH,
        [Description("!endswith")]
        NOT_ENDSWITH,
        [Description("contains")]
        CONTAINS,
        [Description("!contains")]
        NOT_CONTAINS
    }
}
