/*
 * Lists four states a file can have after a transfer.
 */
namespace ExecutionLogic.Process
{
    public enum PostTransferFileStatus
    {
        MISSING,
        MODIFIED,
        ACCEPTED,
        REJECTED
    }
}
