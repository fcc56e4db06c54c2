using System.Threading.Tasks;

namespace RalvaRel.Interface
{
    /// <summary>
    /// The settings dialog as the main window uses it: the licence actions the command automation
    /// and the onboarding ask for, and the tab to show.
    /// </summary>
    public interface ISettingsDialog
    {
        /// <summary>
        /// Activates the key; an empty key is asked for first. True when the licensing reports no
        /// error.
        /// </summary>
        Task<bool> ActivateLicense(string key);

        /// <summary>
        /// Deactivates the licence after the user confirmed it.
        /// </summary>
        Task<bool> DeactivateLicense();

        void RequestTrialLicense(string email);

        /// <summary>
        /// Shows the tab of that name ("General", "Organize", "Transfers", "Connect", "License").
        /// </summary>
        void SelectTab(string name);
    }
}
