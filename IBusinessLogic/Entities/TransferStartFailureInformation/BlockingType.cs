/*
 * Reasons a transfer cannot start, from nothing to transfer to an empty source.
 */
namespace IBusinessLogic.Entities.TransferStartFailureInformation
{
    public enum BlockingType
    {
        NOTHING_TO_TRANSFER,
        SOURCE_NOT_AVAILABLE,
        DESTINATION_NOT_AVAILABLE,
        WRITEPROTECTED,
        SOURCE_IS_EMPTY
    }
}
