namespace Resources.Types
{
    /// <summary>
    /// Why a directory could not be copied. The upper-case members keep the values of the older
    /// IBusinessLogic.Types copy; the other names are aliases of them.
    /// </summary>
    public enum CopyDirectoryFailureReason
    {
        INDEXINGFAILED = 0,
        OTHER = 1,
        Other = OTHER,
        FILTERED = 2
    }
}
