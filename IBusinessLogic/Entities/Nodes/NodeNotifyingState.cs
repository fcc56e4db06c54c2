/*
 * Outcomes ordered by severity; SourceNode.StateToNotify depends on this declaration order.
 */
namespace IBusinessLogic.Entities.Nodes
{
    public enum NodeNotifyingState
    {
        NONE,
        COMPLETED,
        WARNINGS,
        FAILED
    }
}
