namespace Resources.Types
{
    /// <summary>
    /// The license states. Members of the older BrateNix.Interfaces copy keep their values,
    /// except INVALID: the state is held only in memory and SettingProvider.LicenseState is zero
    /// until the licence check sets it, so zero must not read as invalid (the application closes on
    /// Invalid). Zero is Unknown instead. The other names are aliases, ordered so that ToString
    /// gives the licensing provider's names.
    /// </summary>
    public enum LicenseState
    {
        Unknown = 0,
        UNLICENSED = 1,
        Unlicensed = UNLICENSED,
        TRIALREQUESTED = 2,
        UnlicensedTrialNotActivated = TRIALREQUESTED,
        TRIAL = 3,
        UnlicensedTrialActivated = TRIAL,
        Trial = TRIAL,
        TRIAL_RUNNING = TRIAL,
        TRIALEXTENDED = 4,
        TRIALEXPIRED = 5,
        TrialExpired = TRIALEXPIRED,
        TRIAL_ENDED = TRIALEXPIRED,
        UnlicensedTrialExpired = TRIALEXPIRED,
        Licensed = LICENSED,
        LICENSED = 6,
        UnlicensedUpdatesExpired = UPDATESEXPIRED,
        UPDATESEXPIRED = 7,
        UPDATE_AVAILABLE = UPDATESEXPIRED,
        LICENSEEXPIRED = 8,
        UnlicensedProjectExpired = LICENSEEXPIRED,
        LicenseExpired = LICENSEEXPIRED,
        LICENSE_EXPIRED = LICENSEEXPIRED,
        DEACTIVATED = 9,
        LICENSE_DEACTIVATED_EXTERNALLY = DEACTIVATED,
        REVOKED = 10,
        Invalid = INVALID,
        INVALID = 11
    }
}
