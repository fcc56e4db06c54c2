/*
 * Status of one transfer, which ConnectSource folds into an event state and message.
 */
namespace Connect
{
    public enum TransferStatus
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
        COMPLETED_WITH_WARNINGS
    }
}
