namespace Resources.Types
{
    /// <summary>
    /// The program mode. Held only in memory (SettingProvider.HedgeMode), which the licence check
    /// sets; until it has run the mode is zero, so the unlimited FULL mode is zero; the older
    /// BrateNix.Interfaces copy had ONE_GB at zero, which would limit transfers to 1 GB until then.
    /// </summary>
    public enum HedgeMode
    {
        FULL = 0,
        ONE_GB = 1,
        Free = ONE_GB,
        HedgeFree = ONE_GB
    }
}
