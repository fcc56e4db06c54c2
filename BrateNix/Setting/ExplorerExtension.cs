/*
 * Holds a single true/false setting reached through the detail name Enabled, matched
 * case-insensitively. Any other name goes to ThrowArgumentException.
 */
#region

using System;

#endregion

namespace BrateNix.Setting {
    internal class ExplorerExtension : SpecificSettingBase {
        public override T GetValue<T>(string settingDetail) {
            if (string.IsNullOrWhiteSpace(settingDetail))
                throw new ArgumentException("The provided string is empty");

            // Reading does not check T, so the false default is converted to the requested T:
            // "False" for a string and 0 for an int.
            if (settingDetail.ToUpper() == "ENABLED")
                return GetRegistryValueSpecialization<T>((T)Convert.ChangeType(false, typeof(T)), "Enabled");

            ThrowArgumentException("Setting Detail: " + settingDetail + " does not exists");
            // A return is required here because the compiler cannot tell whether
            // ThrowArgumentException returns.
            return (T)Convert.ChangeType(string.Empty, typeof(T));
        }

        public override void SetValue<T>(T newValue, string settingDetail) {
            if (string.IsNullOrWhiteSpace(settingDetail))
                throw new ArgumentException("The provided string is empty");

            if (settingDetail.ToUpper() == "ENABLED") {
                ValidateIsOfType<T>(typeof (bool));
                SetRegistryKeyValue(newValue, "Enabled");
            } else
                ThrowArgumentException("Setting Detail: " + settingDetail + " does not exists");
        }
    }
}
