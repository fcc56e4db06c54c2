/*
 * Kinds of node label: standard, automatic or custom.
 */
namespace IBusinessLogic.Entities.Nodes
{
    public enum LabelType
    {
        STANDARD,
        AUTO,
        CUSTOM
    }
}
