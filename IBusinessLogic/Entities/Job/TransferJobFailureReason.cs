/*
 * Twelve transfer job failure reasons, implicitly valued 0 through 11 in declaration order, so
 * OTHER is 11.
 */
namespace IBusinessLogic.Entities.Job
{
    public enum TransferJobFailureReason
    {
        DIRECTORYERROR,
        FILENOTFOUND,
        CHECKPOINTFAILED_HW,
        CHECKPOINTFAILED_MHL,
        VERIFICATIONFAILED,
        PERMISSIONDENIED,
        CANCELED,
        TIMEOUT,
        DEVICENOTREADY,
        IOERROR,
        INDEXINGERROR,
        OTHER
    }
}
