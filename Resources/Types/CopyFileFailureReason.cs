namespace Resources.Types
{
    /// <summary>
    /// Why a file could not be copied. The upper-case members keep the values of the older
    /// IBusinessLogic.Types copy; the names of the failure classification, the processors and
    /// the execution log are aliases of them or are added at the end.
    /// </summary>
    public enum CopyFileFailureReason
    {
        FILENOTFOUND = 0,
        FileMissingAtSource = FILENOTFOUND,
        SourceDoesNotExist = FILENOTFOUND,
        CHECKPOINTFAILED_HW = 1,
        VerificationSourceInconsistent = CHECKPOINTFAILED_HW,
        CHECKPOINTFAILED_MHL = 2,
        ChecksumMismatch = CHECKPOINTFAILED_MHL,
        VERIFICATIONFAILED = 3,
        FailedVerification = VERIFICATIONFAILED,
        PERMISSIONDENIED = 4,
        NoWritePermissionToTargetDrive = PERMISSIONDENIED,
        CANCELED = 5,
        Canceled = CANCELED,
        Aborted = CANCELED,
        OperationAborted = CANCELED,
        OperationCancelled = CANCELED,
        TIMEOUT = 6,
        DEVICENOTREADY = 7,
        DisconnectionDestination = DEVICENOTREADY,
        IOERROR = 8,
        IOException = IOERROR,
        CORRUPTED = 9,
        CorruptFile = CORRUPTED,
        INDEXINGFAILED = 10,
        OTHER = 11,
        Other = OTHER,
        FILTERED = 12,
        ManuallyFiltered = FILTERED,
        LIMITED = 13,
        TransferLimit = LIMITED,
        Unknown = 14,
        None = Unknown,
        NoError = Unknown,
        NoFailure = Unknown,
        InvalidPathOrFileName = 15,
        Parameter = 16,
        FileInUse = 17,
        OutOfDiskSpace = 18,
        NewerThanSource = 19,
        SkippedFile = 20,
        VerifyNotExist = 21
    }
}
