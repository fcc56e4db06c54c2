/*
 * Reads, writes and deletes one text setting, Pattern, chosen by a case-insensitive detail name.
 * In each method, any other name goes to ThrowArgumentException.
 */
#region

using System;

#endregion

namespace BrateNix.Setting {
    public class Label : SpecificSettingBase {
        public override T GetValue<T>(string settingDetail) {
            if (string.IsNullOrWhiteSpace(settingDetail))
                throw new ArgumentException("The provided string is empty");

            // Reading does not check T and passes an empty string, converted to T, as the default.
            if (settingDetail.ToUpper() == "PATTERN")
                return GetRegistryValueSpecialization<T>((T)Convert.ChangeType(string.Empty, typeof(T)), "Pattern");

            ThrowArgumentException("Setting Detail: " + settingDetail + " does not exists");
            // This return exists because the compiler requires one on every path and cannot tell
            // whether ThrowArgumentException returns.
            return (T)Convert.ChangeType(string.Empty, typeof(T));
        }

        public override void SetValue<T>(T newValue, string settingDetail) {
            if (string.IsNullOrWhiteSpace(settingDetail))
                throw new ArgumentException("The provided string is empty");

            if (settingDetail.ToUpper() == "PATTERN") {
                ValidateIsOfType<T>(typeof (string));
                // A null pattern is written as an empty string rather than passed on as null, so a
                // cleared pattern is stored as empty text.
                if (newValue == null)
                    SetRegistryKeyValue(string.Empty, "Pattern");
                else
                    SetRegistryKeyValue(newValue, "Pattern");
            }
            else
                ThrowArgumentException("Setting Detail: " + settingDetail + " does not exists");
        }

        public override void DeleteValue(string settingDetail) {
            if (string.IsNullOrWhiteSpace(settingDetail))
                throw new ArgumentException("The provided string is empty");

            if (settingDetail.ToUpper() == "PATTERN")
                DeleteRegistryKeyValue("Pattern");
            else
                ThrowArgumentException("Setting Detail: " + settingDetail + " does not exists");
        }
    }
}
