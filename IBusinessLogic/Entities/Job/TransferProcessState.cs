/*
 * Three transfer process stages, valued 0 to 2 in declaration order.
 */
namespace IBusinessLogic.Entities.Job
{
    public enum TransferProcessState
    {
        CHECKPOINT,
        TRANSFER,
        VERIFICATION
    }
}
