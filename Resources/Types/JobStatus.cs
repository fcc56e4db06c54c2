namespace Resources.Types
{
    /// <summary>
    /// The status of a job or transfer. The upper-case members keep the values of the older
    /// IBusinessLogic.Types copy; the transfer, verification, repair and UI names are aliases of
    /// them. QUEUED is zero, so a new status reads as queued until it is set. The names are
    /// ordered so that ToString gives the upper-case name, which the analytics reports map.
    /// </summary>
    public enum JobStatus
    {
        None = QUEUED,
        Uninitialized = QUEUED,
        Created = QUEUED,
        QUEUED = 0,
        WaitingForDisk = QUEUED,
        Transferring = STARTED,
        Initialized = STARTED,
        Ready = STARTED,
        STARTED = 1,
        Indexing = INDEXING,
        INDEXING = 2,
        Validating = INDEXING,
        Executing = PROCESSING,
        PROCESSING = 3,
        InProgress = PROCESSING,
        Copying = PROCESSING,
        Paused = PAUSED,
        Pauzed = PAUSED,
        PAUSED = 4,
        Canceling = CANCELING,
        CANCELING = 5,
        Cancelling = CANCELING,
        Canceled = CANCELED,
        CANCELED = 6,
        Cancelled = CANCELED,
        FINISHING = 7,
        Finishing = FINISHING,
        Failed = FAILED,
        FAILED = 8,
        Error = FAILED,
        SUCCEEDED = 9,
        Finished = SUCCEEDED,
        Completed = SUCCEEDED,
        COMPLETED_WITH_WARNINGS = 10,
        CompletedWithWarnings = COMPLETED_WITH_WARNINGS,
        LIMITED = 11,
        CompletedLimited = LIMITED,
        WaitingForVerify = 12
    }
}
