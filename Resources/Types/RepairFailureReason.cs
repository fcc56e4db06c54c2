namespace Resources.Types
{
    /// <summary>
    /// Why a file could not be repaired. The upper-case members keep the values of the older
    /// IBusinessLogic.Types copy; the other names are aliases of them.
    /// </summary>
    public enum RepairFailureReason
    {
        FILENOTFOUND = 0,
        VERIFICATIONFAILED = 1,
        PERMISSIONDENIED = 2,
        CANCELED = 3,
        TIMEOUT = 4,
        DEVICENOTREADY = 5,
        IOERROR = 6,
        CORRUPTED = 7,
        OTHER = 8,
        NOSOURCEAVAILABLE = 9,
        NoSourceToRepairFrom = NOSOURCEAVAILABLE
    }
}
