/*
 * Reads, writes and removes two true/false opt-out flags, HFS and ResetDisks. Each flag is picked
 * by a case-insensitive detail name and kept under a value of the same name through the base class
 * helpers. DeleteValue takes no detail name and removes both flags plus a third value,
 * OrganizeAlert, which the getter and setter do not reach.
 */
#region

using System;

#endregion

namespace BrateNix.Setting {
    internal class AlertOptOut : SpecificSettingBase {
        public override void DeleteValue() {
            DeleteRegistryKeyValue("HFS");
            DeleteRegistryKeyValue("ResetDisks");
            DeleteRegistryKeyValue("OrganizeAlert");
        }

        /// <summary>
        /// T is not checked here, unlike in SetValue, so the false default is converted to whatever
        /// T is asked for: "False" for a string and 0 for an int.
        /// </summary>
        public override T GetValue<T>(string settingDetail) {
            if (string.IsNullOrWhiteSpace(settingDetail))
                throw new ArgumentException("The provided string is empty");

            switch (settingDetail.ToUpperInvariant()) {
                case "HFS":
                    return GetRegistryValueSpecialization<T>((T)Convert.ChangeType(false, typeof (T)), "HFS");
                case "RESETDISKS":
                    return GetRegistryValueSpecialization<T>((T)Convert.ChangeType(false, typeof (T)), "ResetDisks");
                default:
                    ThrowArgumentException("Setting Detail: " + settingDetail + " does not exists");
                    // The compiler needs a return on this path because it cannot tell whether
                    // ThrowArgumentException returns.
                    return (T)Convert.ChangeType(string.Empty, typeof(T));
            }
        }

        public override void SetValue<T>(T newValue, string settingDetail) {
            if (string.IsNullOrWhiteSpace(settingDetail))
                throw new ArgumentException("The provided string is empty");

            switch (settingDetail.ToUpperInvariant()) {
                case "HFS":
                    ValidateIsOfType<T>(typeof (bool));
                    SetRegistryKeyValue(newValue, "HFS");
                    break;
                case "RESETDISKS":
                    ValidateIsOfType<T>(typeof(bool));
                    SetRegistryKeyValue(newValue, "ResetDisks");
                    break;
                default:
                    ThrowArgumentException("Setting Detail: " + settingDetail + " does not exists");
                    break;
            }
        }
    }
}
