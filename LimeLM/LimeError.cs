namespace LimeLM
{
    /// <summary>
    /// Why the last licence request failed. The licensing provider uses the upper-case names, the settings
    /// dialog the others; each of those is an alias of the one it means.
    /// </summary>
    public enum LimeError
    {
        NONE = 0,
        None = NONE,
        OFFLINE = 1,
        OfflineError = OFFLINE,
        INVALID_KEY = 2,
        KeyNotValidAnymore = INVALID_KEY,
        NO_ACTIVATIONS_LEFT = 3,
        NoActivationsLeft = NO_ACTIVATIONS_LEFT,
        // A failure of the licensing library, with its own description.
        LIME_ERROR = 4,
        SpecificError = LIME_ERROR,
        TRIAL_NOT_ELIGIBLE = 5,
        TrialNotEligible = TRIAL_NOT_ELIGIBLE,
        GENERAL = 6,
        Unknown = GENERAL,
        KEY_NOT_FOUND = 7,
        KeyNotFound = KEY_NOT_FOUND,
        EXPIRED = 8,
        KeyExpired = EXPIRED,
        BLOCKED = 9,
        KeyBlocked = BLOCKED,
        ALREADY_ACTIVATED = 10,
        KeyAlreadyActivated = ALREADY_ACTIVATED,
        ACTIVATE_PROJECT_LICENSE_FAILED = 11,
        ActivateProjectLicenseFailed = ACTIVATE_PROJECT_LICENSE_FAILED
    }
}
