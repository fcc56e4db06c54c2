/*
 * Processing stages a drive can report, from idle to ejecting.
 */
namespace IBusinessLogic.Entities.Nodes
{
    public enum DriveProcessingState
    {
        IDLE,
        TRANSFER,
        VERIFICATION,
        REPAIR,
        FINISHED,
        EJECTING
    }
}
