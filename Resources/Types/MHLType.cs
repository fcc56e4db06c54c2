namespace Resources.Types
{
    /// <summary>
    /// Which media hash list is written. Stored as an int by the MHL setting, where an unset
    /// value reads as 1 (ASCMHL).
    /// </summary>
    public enum MHLType
    {
        Disabled = 0,
        ASCMHL = 1
    }
}
