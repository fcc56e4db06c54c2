using System.ComponentModel;

namespace Resources.Types
{
    /// <summary>
    /// How a filter rule joins the next one. Filter rules are stored in JSON by their Description
    /// text. NONE is zero, so a rule without an explicit operator joins with nothing.
    /// </summary>
    public enum FilterRuleOperator
    {
        [Description("")]
        NONE = 0,
        [Description("and")]
        AND = 1,
        [Description("or")]
        OR = 2
    }
}
