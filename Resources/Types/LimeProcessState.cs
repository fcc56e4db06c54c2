using System.ComponentModel;

namespace Resources.Types
{
    /// <summary>
    /// States of a process that talks to the licensing server (activation, deactivation, trial
    /// request). The settings dialog shows the Description, which every alias shares with its
    /// member. The upper-case members keep the values of the older BrateNix.Interfaces copy.
    /// </summary>
    public enum LimeProcessState
    {
        [Description("")]
        NONE = 0,
        [Description("")]
        Idle = NONE,
        [Description("Requesting trial")]
        REQUEST_TRIAL_MAIL = 1,
        [Description("Starting trial")]
        REQUEST_TRIAL = 2,
        [Description("Starting trial")]
        RequestingTrial = REQUEST_TRIAL,
        [Description("Activating")]
        ACTIVATING = 3,
        [Description("Activating")]
        Activating = ACTIVATING,
        [Description("Deactivating")]
        DEACTIVATING = 4,
        [Description("Deactivating")]
        Deactivating = DEACTIVATING,
        [Description("Activating trial extension")]
        ACTIVATING_TRIAL_EXTENSION = 5
    }
}
