namespace Resources.Types
{
    /// <summary>
    /// The type of progress indicator. Stored as an int by the ProgressIndication setting, where
    /// an unset value reads as 0 (BYTESCOPIED); the values follow the older BrateNix.Interfaces
    /// copy.
    /// </summary>
    public enum ProgressIndicationType
    {
        BYTESCOPIED = 0,
        SPEED = 1,
        ETA = 2
    }
}
