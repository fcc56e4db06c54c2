/*
 * Five verification job failure reasons, implicitly numbered 0 to 4.
 */
namespace IBusinessLogic.Entities.Job
{
    public enum VerificationJobFailureReason
    {
        VERIFICATIONFAILED,
        PERMISSIONDENIED,
        CANCELED,
        FILENOTFOUND,
        OTHER
    }
}
