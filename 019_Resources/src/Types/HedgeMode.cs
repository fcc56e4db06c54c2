namespace Resources.Types
{
    /// <summary>
    /// The program mode. Held only in memory (SettingProvider.HedgeMode), which nothing sets, so
    /// the unlimited FULL mode is zero; the older BrateNix.Interfaces copy had ONE_GB at zero,
    /// which would limit every transfer to 1 GB.
    /// </summary>
    public enum HedgeMode
    {
        FULL = 0,
        ONE_GB = 1,
        Free = ONE_GB,
        HedgeFree = ONE_GB
    }
}
