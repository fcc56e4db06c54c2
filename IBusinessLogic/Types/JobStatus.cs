/*
 * Twelve job statuses, QUEUED 0 to LIMITED 11; QUEUED is the default value.
 */
namespace IBusinessLogic.Types
{
    public enum JobStatus
    {
        QUEUED,
        STARTED,
        INDEXING,
        PROCESSING,
        PAUSED,
        CANCELING,
        CANCELED,
        FINISHING,
        FAILED,
        SUCCEEDED,
        COMPLETED_WITH_WARNINGS,
        LIMITED
    }
}
