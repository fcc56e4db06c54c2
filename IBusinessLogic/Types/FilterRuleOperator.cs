/*
 * Filter rule operators; each carries a Description attribute with its text.
 */
using System.ComponentModel;

namespace IBusinessLogic.Types
{
    public enum FilterRuleOperator
    {
        [Description("")]
        NONE,
        [Description("and")]
        AND,
        [Description("or")]
        OR
    }
}
