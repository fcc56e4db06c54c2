/*
 * Gives access to licence and service values by detail name. Reading covers seven details, from
 * the ProgressState enum to several text values with their own defaults. Writing covers only
 * ProgressState, Version and Email, and deleting covers only ProgressState, Version and
 * Information. ProgressState is kept as an integer and converted to and from LicenseProgressState
 * at the edges.
 */
#region

using Resources.Types;
using System;

#endregion

namespace BrateNix.Setting {
    internal class License : SpecificSettingBase {
        /// <summary>
        /// Most details fall back to a default when unset; ApiServer and HedgeStore fall back to
        /// fixed URLs, SentryDsn (the crash reports' address) to none.
        /// </summary>
        public override T GetValue<T>(string settingDetail) {
            if (string.IsNullOrWhiteSpace(settingDetail))
                throw new ArgumentException("The provided string is empty");

            switch (settingDetail.ToUpper()) {
                case "PROGRESSSTATE":
                    // ProgressState is returned only when T is LicenseProgressState. For any other
                    // T the switch breaks, and the method returns an empty string converted to T.
                    if (typeof(T).Equals(typeof (LicenseProgressState)))
                        return
                            (T)Convert.ChangeType((LicenseProgressState)
                            GetRegistryValueSpecialization(0, "ProgressState"), typeof(T));
                    break;
                case "VERSION":
                    return GetRegistryValueSpecialization((T)Convert.ChangeType(string.Empty, typeof(T)), "Version");
                case "EMAIL":
                    return GetRegistryValueSpecialization((T)Convert.ChangeType(string.Empty, typeof(T)), "Email");
                case "APISERVER":
                    // ApiServer, SentryDsn and HedgeStore can be read here but have no matching
                    // case in SetValue or DeleteValue.
                    return GetRegistryValueSpecialization((T)Convert.ChangeType("https://api.vendor.example", typeof(T)), "ApiServer");
                case "INFORMATION":
                    return GetRegistryValueSpecialization((T)Convert.ChangeType(string.Empty, typeof(T)), "Information");
                case "SENTRYDSN":
                    return GetRegistryValueSpecialization((T)Convert.ChangeType(Resources.Constants.SENTRY_URL, typeof(T)), "SentryDsn");
                case "HEDGESTORE":
                    return GetRegistryValueSpecialization((T)Convert.ChangeType("https://store.vendor.example", typeof(T)), "HedgeStore");
                default:
                    ThrowArgumentException("Setting Detail: " + settingDetail + " does not exists");
                    break;
            }

            // This line is reached after a ProgressState type mismatch and after the default case,
            // and it gives an empty string converted to T.
            return (T)Convert.ChangeType(string.Empty, typeof (T));
        }

        public override void SetValue<T>(T newValue, string settingDetail) {
            if (string.IsNullOrWhiteSpace(settingDetail))
                throw new ArgumentException("The provided string is empty");

            switch (settingDetail.ToUpper()) {
                case "PROGRESSSTATE":
                    ValidateIsOfType<T>(typeof(LicenseProgressState));
                    // Convert.ToInt32 turns the enum into its underlying number, the same form the
                    // getter reads back and casts.
                    SetRegistryKeyValue(Convert.ToInt32(newValue), "ProgressState");
                    break;
                case "VERSION":
                    ValidateIsOfType<T>(typeof(string));
                    SetRegistryKeyValue(newValue, "Version");
                    break;
                case "EMAIL":
                    ValidateIsOfType<T>(typeof(string));
                    SetRegistryKeyValue(newValue, "Email");
                    break;
                default:
                    ThrowArgumentException("Setting Detail: " + settingDetail + " does not exists");
                    break;
            }
        }

        public override void DeleteValue(string settingDetail) {
            if (string.IsNullOrWhiteSpace(settingDetail))
                throw new ArgumentException("The provided string is empty");

            // Email can be written but not deleted, and Information can be deleted but not written
            // through this class.
            switch(settingDetail.ToUpper()){
                case "PROGRESSSTATE":
                    DeleteRegistryKeyValue("ProgressState");
                    break;
                case "VERSION":
                    DeleteRegistryKeyValue("Version");
                    break;
                case "INFORMATION":
                    DeleteRegistryKeyValue("Information");
                    break;
                default:
                    ThrowArgumentException("Setting Detail: " + settingDetail + " does not exists");
                    break;
            }
        }
    }
}
