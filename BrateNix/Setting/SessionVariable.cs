/*
 * Keeps three values by detail name: SelectedPreset as text, and PresetsEnabled and ReviewVisible
 * as flags. All three can be read and written, and each write checks T against that value's type.
 * Only SelectedPreset and ReviewVisible can be deleted.
 */
#region

using System;

#endregion

namespace BrateNix.Setting {
    internal class SessionVariable : SpecificSettingBase {
        public override T GetValue<T>(string settingDetail) {
            if (string.IsNullOrWhiteSpace(settingDetail))
                throw new ArgumentException("The provided string is empty");

            switch (settingDetail.ToUpperInvariant()) {
                case "SELECTEDPRESET":
                    // Reads skip the type check. SelectedPreset defaults to empty, PresetsEnabled
                    // to true and ReviewVisible to false, each converted to the requested T, so
                    // reading PresetsEnabled as a string gives "True" as the default.
                    return GetRegistryValueSpecialization((T)Convert.ChangeType(string.Empty, typeof(T)), "SelectedPreset");
                case "PRESETSENABLED":
                    return GetRegistryValueSpecialization((T)Convert.ChangeType(true, typeof(T)), "PresetsEnabled");
                case "REVIEWVISIBLE":
                    return GetRegistryValueSpecialization((T)Convert.ChangeType(false, typeof(T)), "ReviewVisible");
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

            // A wrong T for the chosen detail is passed to ValidateIsOfType before anything is
            // written.
            switch (settingDetail.ToUpperInvariant()) {
                case "SELECTEDPRESET":
                    ValidateIsOfType<T>(typeof(string));
                    SetRegistryKeyValue(newValue, "SelectedPreset");
                    break;
                case "PRESETSENABLED":
                    ValidateIsOfType<T>(typeof(bool));
                    SetRegistryKeyValue(newValue, "PresetsEnabled");
                    break;
                case "REVIEWVISIBLE":
                    ValidateIsOfType<T>(typeof(bool));
                    SetRegistryKeyValue(newValue, "ReviewVisible");
                    break;
                default:
                    ThrowArgumentException("Setting Detail: " + settingDetail + " does not exists");
                    break;
            }
        }

        public override void DeleteValue(string settingDetail) {
            if (string.IsNullOrWhiteSpace(settingDetail))
                throw new ArgumentException("The provided string is empty");

            // PresetsEnabled has no delete case, so asking to delete it goes to
            // ThrowArgumentException like an unknown name.
            switch (settingDetail.ToUpperInvariant()) {
                case "SELECTEDPRESET":
                    DeleteRegistryKeyValue("SelectedPreset");
                    break;
                case "REVIEWVISIBLE":
                    DeleteRegistryKeyValue("ReviewVisible");
                    break;
                default:
                    ThrowArgumentException("Setting Detail: " + settingDetail + " does not exists");
                    break;
            }
        }
    }
}
