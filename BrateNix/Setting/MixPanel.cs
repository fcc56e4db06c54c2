using BrateNix.Interfaces;
using Resources;
using Utilities;
using System;

namespace BrateNix.Setting {
    /// <summary>
    /// MixPanel setting wrapper
    /// </summary>
    class MixPanel : SpecificSettingBase {

        private const string IDENTIFIER = "Identifier";
        private const string TRANSFERS = "Transfers";

        /// <summary>
        /// Sets the value of a specific setting down in the registry.
        /// </summary>
        /// <typeparam name="T">The type of the setting.</typeparam>
        /// <param name="newValue">The new value of the specific setting detail</param>
        /// <param name="settingDetail">A string with a value that defines what type of setting that is to be changed.</param>
        public override void SetValue<T>(T newValue, string settingDetail) {
            SetRegistryKeyValue(newValue, settingDetail);
        }

        /// <summary>
        /// Gets the value of a specific setting detail down in the registry.
        /// </summary>
        /// <typeparam name="T">The type of the setting.</typeparam>
        /// <param name="settingDetail">A string with a value that defines what type of setting that is to be retrieved.</param>
        /// <returns>A typed value of the setting.</returns>
        public override T GetValue<T>(string settingDetail) {
            // Null, empty and whitespace-only details are rejected before the switch, so ToUpper
            // never runs on null.
            if (string.IsNullOrWhiteSpace(settingDetail)) {
                throw new ArgumentException("The provided string is empty");
            }

            // Matching is case-insensitive, so "token" and "Token" both pick the token branch.
            switch (settingDetail.ToUpperInvariant()) {
                case "TOKEN":
                    // The token is computed from the release type on every call and is never read
                    // from the registry.
                    return (T)Convert.ChangeType(RetrieveMixPanelToken(), typeof(T));
                case "TRANSFERS":
                    // A missing transfer count reads as zero.
                    return GetRegistryValueSpecialization((T)Convert.ChangeType(0, typeof(T)), TRANSFERS);
                case "IDENTIFIER":
                    // The first read of the identifier also creates and stores it.
                    return (T)Convert.ChangeType(RetrieveRegistryKey<T>(), typeof(T));
                default:
                    // The return after this call only satisfies the compiler's need for a value on
                    // this path.
                    ThrowArgumentException("Setting Detail: " + settingDetail + " does not exists");
                    return (T)Convert.ChangeType(string.Empty, typeof(T));
            }
        }

        /// <summary>
        /// Checks the release type; beta and release builds get the production Mixpanel token,
        /// all other builds get the development token to mark mixpanel events as development rather then production.
        /// </summary>
        /// <returns>A string Mixpanel token</returns>
        private static string RetrieveMixPanelToken() {
            string newValue = Constants.MIXPANEL_DEV_TOKEN;
            // The release type is read fresh on every call, so changing it switches the token
            // straight away.
            Resources.Types.ReleaseTypeEnum releaseType = new ReleaseType().GetValue<Resources.Types.ReleaseTypeEnum>();

            // ALPHA, and any other release type value, keeps the development token.
            if (releaseType == Resources.Types.ReleaseTypeEnum.BETA ||releaseType == Resources.Types.ReleaseTypeEnum.RELEASE) {
                newValue = Constants.MIXPANEL_TOKEN;
            }

            return newValue;
        }

        /// <summary>
        /// Retrieves the value in the registry of the Mixpanel identifier, this identifies the user in Mixpanel.
        /// </summary>
        /// <typeparam name="T">The type of the setting. In this case its expected to be a string.</typeparam>
        /// <returns>The value.</returns>
        private string RetrieveRegistryKey<T>() {
            // A missing identifier marks the first run; a new GUID is stored so later reads return
            // the same value.
            if(!RegistryKeyExists(IDENTIFIER)) {
                m_Logger.Debug("Initial run of application, Gui");
                SetRegistryKeyValue(Guid.NewGuid().ToString(), IDENTIFIER);
            }
            // The stored value is turned back into a string, so T should be string, as the
            // helper's return type expects.
            return GetRegistryValueSpecialization((T)Convert.ChangeType(string.Empty, typeof(T)), IDENTIFIER).ToString();
        }
    }
}
