/*
 * Manages four values picked by detail name: Enabled as a flag, and Destinations, Extensions and
 * Elements as text. Reading and writing cover all four, each with its own default and type check.
 * Only Elements can be removed through DeleteValue.
 */
#region

using System;

#endregion

namespace BrateNix.Setting {
    internal class Iconik : SpecificSettingBase {
        /// <summary>
        /// Reading does not check T, so each default is converted to whatever T is requested;
        /// reading Enabled as a string gives "False" as the default.
        /// </summary>
        public override T GetValue<T>(string settingDetail) {
            if (string.IsNullOrWhiteSpace(settingDetail))
                throw new ArgumentException("The provided string is empty");

            switch (settingDetail.ToUpperInvariant()) {
                case "ENABLED":
                    return GetRegistryValueSpecialization((T)Convert.ChangeType(false, typeof(T)), "Enabled");
                case "DESTINATIONS":
                    return GetRegistryValueSpecialization((T)Convert.ChangeType(string.Empty, typeof(T)), "Destinations");
                case "EXTENSIONS":
                    return GetRegistryValueSpecialization((T)Convert.ChangeType(string.Empty, typeof(T)), "Extensions");
                case "ELEMENTS":
                    // Elements defaults to the text {Source Name} rather than to an empty string.
                    return GetRegistryValueSpecialization((T)Convert.ChangeType("{Source Name}", typeof(T)), "Elements");
                default:
                    ThrowArgumentException("Setting Detail: " + settingDetail + " does not exists");
                    return (T)Convert.ChangeType(string.Empty, typeof (T));
            }
        }

        /// <summary>
        /// Before writing, each detail checks T against its own type: bool for Enabled and string
        /// for the other three.
        /// </summary>
        public override void SetValue<T>(T newValue, string settingDetail) {
            if (string.IsNullOrWhiteSpace(settingDetail))
                throw new ArgumentException("The provided string is empty");

            switch (settingDetail.ToUpperInvariant()) {
                case "ENABLED":
                    ValidateIsOfType<T>(typeof (bool));
                    SetRegistryKeyValue(newValue, "Enabled");
                    break;
                case "DESTINATIONS":
                    ValidateIsOfType<T>(typeof(string));
                    SetRegistryKeyValue(newValue, "Destinations");
                    break;
                case "EXTENSIONS":
                    ValidateIsOfType<T>(typeof(string));
                    SetRegistryKeyValue(newValue, "Extensions");
                    break;
                case "ELEMENTS":
                    ValidateIsOfType<T>(typeof(string));
                    SetRegistryKeyValue(newValue, "Elements");
                    break;
                default:
                    ThrowArgumentException("Setting Detail: " + settingDetail + " does not exists");
                    break;
            }
        }

        public override void DeleteValue(string settingDetail) {
            if (string.IsNullOrWhiteSpace(settingDetail))
                throw new ArgumentException("The provided string is empty");

            // Enabled, Destinations and Extensions have no delete path, so naming any of them goes
            // to ThrowArgumentException like an unknown name.
            if (settingDetail.ToUpper() == "ELEMENTS")
                DeleteRegistryKeyValue("Elements");
            else
                ThrowArgumentException("Setting Detail: " + settingDetail + " does not exists");
        }
    }
}
