using System;
using Resources;

namespace BrateNix.Setting
{
    /// <summary>
    /// Handles setting and retrieving user configurable onboarding settings
    /// </summary>
    internal class Onboarding : SpecificSettingBase
    {
        #region Methods

        /// <summary>
        /// Handles getting the data related to the onboarding window
        /// </summary>
        /// <typeparam name="T">Expected to be a string</typeparam>
        /// <param name="settingDetail">A case insensitive string indicating which onboarding data to retrieve</param>
        /// <returns>Looks for a specific registry location and retrieves a string</returns>
        public override T GetValue<T>(string settingDetail)
        {
            if (string.IsNullOrWhiteSpace(settingDetail))
            {
                throw new ArgumentException("The provided string is empty");
            }

            // WhatsNewVersion is the only recognised name; any other name throws.
            if (settingDetail.ToUpperInvariant() == "WHATSNEWVERSION")
            {
                ValidateIsString<T>();
                // Defaults to empty when the value is absent, so an empty result means no version
                // has been recorded yet.
                return GetRegistryValueSpecialization<T>((T)Convert.ChangeType(string.Empty, typeof(T)), "WhatsNewVersion");
            }

            ThrowArgumentException("Setting Detail: " + settingDetail + " does not exists");
            return (T)Convert.ChangeType(string.Empty, typeof(T));
        }

        /// <summary>
        /// Handles setting the data the onboarding dialog related implemenations (not limited to) uses for display or other logic reasons
        /// </summary>
        /// <typeparam name="T">Expected to be a string</typeparam>
        /// <param name="newValue">A string to indicate what the data should be preceeded by</param>
        /// <param name="settingDetail">A case insensitive string indicating which piece of data related to onboarding to set</param>
        public override void SetValue<T>(T newValue, string settingDetail)
        {
            if (string.IsNullOrWhiteSpace(settingDetail))
            {
                throw new ArgumentException("The provided string is empty");
            }

            if (settingDetail.ToUpperInvariant() == "WHATSNEWVERSION")
            {
                ValidateIsString<T>();
                // The value is written as given, with no null or empty handling.
                SetRegistryKeyValue<T>(newValue, "WhatsNewVersion");
                return;
            }

            // The days until the licence expires, written when the renewal screen is chosen.
            if (settingDetail.ToUpper() == "LICENSEEXPIRES")
            {
                SetRegistryKeyValue<T>(newValue, "LicenseExpires");
                return;
            }

            ThrowArgumentException("Setting Detail: " + settingDetail + " does not exists");
        }

        #endregion
    }
}
