/*
 * Ten repair failure reasons; NOSOURCEAVAILABLE is last, so its value is 9.
 */
namespace IBusinessLogic.Types
{
    public enum RepairFailureReason
    {
        FILENOTFOUND,
        VERIFICATIONFAILED,
        PERMISSIONDENIED,
        CANCELED,
        TIMEOUT,
        DEVICENOTREADY,
        IOERROR,
        CORRUPTED,
        OTHER,
        NOSOURCEAVAILABLE
    }
}
