using System.Threading.Tasks;

namespace LimeLM
{
    /// <summary>
    /// The licence check, activation and trial of the program.
    /// </summary>
    public interface ILimeLMProvider
    {
        /// <summary>
        /// The result of the last licence check; replaced by each check.
        /// </summary>
        LimeLicenseInformation LicenseInformation { get; }

        /// <summary>
        /// The versions the licence allows, or null before an online check of a licence.
        /// </summary>
        AllowedVersion AllowedVersion { get; }

        /// <summary>
        /// Checks the licence or the trial and hands the result to the program's settings.
        /// </summary>
        Task<LimeLicenseInformation> CheckLicense();

        /// <summary>
        /// Activates the product key; false, with the reason in LicenseInformation.Error, when refused.
        /// </summary>
        Task<bool> ActivateLicense(string productKey);

        Task<bool> DeactivateLicense();

        /// <summary>
        /// Starts a trial for the e-mail; false, with the reason in LicenseInformation.Error, when refused.
        /// </summary>
        Task<bool> RequestTrial(string email);

        /// <summary>
        /// Records that a trial was asked for with the e-mail, before it is started.
        /// </summary>
        void SetTrialMailRequested(string email);

        bool IsProductKeyValid(string productKey);
    }
}
