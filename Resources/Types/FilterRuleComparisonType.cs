using System.ComponentModel;

namespace Resources.Types
{
    /// <summary>
    /// The type of the comparison. This defines how to compare the file property with the value
    /// defined in the rule. Filter rules are stored in JSON by their Description text, so an
    /// alias carries the same Description as the member it stands for.
    /// </summary>
    public enum FilterRuleComparisonType
    {
        [Description("")]
        NONE = 0,
        [Description("==")]
        EQUALS = 1,
        [Description("!=")]
        NOT_EQUALS = 2,
        [Description("!=")]
        NotEquals = NOT_EQUALS,
        [Description("<")]
        LESS_THAN = 3,
        [Description("<=")]
        LESSER_EQUAL = 4,
        [Description(">")]
        GREATER_THAN = 5,
        [Description(">=")]
        GREATER_EQUAL = 6,
        [Description("startswith")]
        STARTSWITH = 7,
        [Description("!startswith")]
        NOT_STARTSWITH = 8,
        [Description("endswith")]
        ENDSWITH = 9,
        [Description("!endswith")]
        NOT_ENDSWITH = 10,
        [Description("contains")]
        CONTAINS = 11,
        [Description("!contains")]
        NOT_CONTAINS = 12
    }
}
