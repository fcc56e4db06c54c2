/*
 * Nine verification failure reasons, 0 to 8; CANCELED is 3 here but 2 in
 * VerificationJobFailureReason.
 */
namespace IBusinessLogic.Types
{
    public enum VerificationFailureReason
    {
        FILENOTFOUND,
        VERIFICATIONFAILED,
        PERMISSIONDENIED,
        CANCELED,
        TIMEOUT,
        DEVICENOTREADY,
        IOERROR,
        CORRUPTED,
        OTHER
    }
}
