namespace Resources.Types
{
    /// <summary>
    /// The type of license. Held only in memory (SettingProvider.LicenseType); Free is zero, so
    /// the type reads as Free until the license check sets Plus or Pro.
    /// </summary>
    public enum LicenseType
    {
        Free = 0,
        Trial = 1,
        Plus = 2,
        Pro = 3,
        PRO = Pro
    }
}
