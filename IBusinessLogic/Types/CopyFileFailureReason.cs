/*
 * Fourteen file copy failure reasons, 0 to 13; FILENOTFOUND is 0 here but 1 in
 * TransferJobFailureReason.
 */
namespace IBusinessLogic.Types
{
    public enum CopyFileFailureReason
    {
        FILENOTFOUND,
        CHECKPOINTFAILED_HW,
        CHECKPOINTFAILED_MHL,
        VERIFICATIONFAILED,
        PERMISSIONDENIED,
        CANCELED,
        TIMEOUT,
        DEVICENOTREADY,
        IOERROR,
        CORRUPTED,
        INDEXINGFAILED,
        OTHER,
        FILTERED,
        LIMITED
    }
}
