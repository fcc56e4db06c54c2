namespace Resources.Types
{
    /// <summary>
    /// Why a file failed verification. The upper-case members keep the values of the older
    /// IBusinessLogic.Types copy; the other names are aliases of them or are added at the end.
    /// The verification job switches on NoMatch, None, Missing, SourceOpenFail,
    /// DestinationReadAllocate, DestinationReadFail, DestinationReadException, SourceUnusable and
    /// DriveOverflow, so these have distinct values.
    /// </summary>
    public enum VerificationFailureReason
    {
        FILENOTFOUND = 0,
        Missing = FILENOTFOUND,
        FileMissing = FILENOTFOUND,
        VERIFICATIONFAILED = 1,
        NoMatch = VERIFICATIONFAILED,
        FailedVerification = VERIFICATIONFAILED,
        PERMISSIONDENIED = 2,
        CANCELED = 3,
        Aborted = CANCELED,
        TIMEOUT = 4,
        DEVICENOTREADY = 5,
        DeviceRemoved = DEVICENOTREADY,
        IOERROR = 6,
        CORRUPTED = 7,
        CorruptFile = CORRUPTED,
        OTHER = 8,
        Other = OTHER,
        None = 9,
        InUse = 10,
        HashTypeNotSupported = 11,
        SourceOpenFail = 12,
        SourceUnusable = 13,
        DestinationReadAllocate = 14,
        DestinationReadFail = 15,
        DestinationReadException = 16,
        DriveOverflow = 17
    }
}
