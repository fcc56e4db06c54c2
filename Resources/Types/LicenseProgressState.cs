namespace Resources.Types
{
    /// <summary>
    /// The stored progress of the licensing process. Stored as an int by the License setting
    /// (detail "ProgressState"), where an unset value reads as 0 (NONE). The upper-case members
    /// keep the values of the older BrateNix.Interfaces copy; new members are added at the end.
    /// </summary>
    public enum LicenseProgressState
    {
        NONE = 0,
        TRIALREQUESTED = 1,
        TrialProcessProvidingInfo = TRIALREQUESTED,
        TRIALSTARTED = 2,
        TRIALEXTENDED = 3,
        DEACTIVATED = 4,
        LicenseProcessRemoved = DEACTIVATED,
        TrialProcessActivating = 5,
        TrialProcessCompleted = 6,
        LicenseProcessCompleted = 7
    }
}
