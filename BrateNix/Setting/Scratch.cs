/*
 * Reads, writes and deletes Scratch integration settings, choosing the registry value name by
 * matching the detail name case-insensitively in each of three switch-based methods.
 * InstallLocation is taken from the ARRIRAW open command under HKEY_CLASSES_ROOT. The other
 * details use the base class helpers for this setting's key, and reads pass in a default converted
 * to T. Writing covers six details and deleting three, so WatchFolder and InstallLocation can only
 * be read. Each method rejects a blank detail name with ArgumentException before it switches.
 */
#region

using Microsoft.Win32;
using System;

#endregion

namespace BrateNix.Setting {
    internal class Scratch : SpecificSettingBase {
        /// <summary>
        /// InstallLocation is read from the shell registration under HKEY_CLASSES_ROOT; the other
        /// details come from this setting's own key.
        /// </summary>
        public override T GetValue<T>(string settingDetail) {
            if (string.IsNullOrWhiteSpace(settingDetail))
                throw new ArgumentException("The provided string is empty");

            // ToUpperInvariant gives a culture-independent match, so any casing of a detail name
            // selects the same case.
            switch (settingDetail.ToUpperInvariant()) {
                case "INSTALLLOCATION":
                    // Remains null when the key is absent or cannot be read, so callers must
                    // handle null.
                    string currentValue = null;
                    // Failures opening or reading the key are caught and ignored, so a read error
                    // looks the same as a missing registration.
                    try {
                        using (var key = Registry.ClassesRoot.OpenSubKey(@"ARRIRAW\shell\open\command")) {
                            if (key != null) {
                                // A null value name reads the key's default value, and the
                                // string.Empty fallback stops ToString from being called on null
                                // when no default is stored.
                                currentValue = key.GetValue(null, string.Empty)
                                    .ToString();
                                // Splitting on the quote character with empty entries removed
                                // turns "C:\Tools\app.exe" "%1" into the bare path in element
                                // zero; a command without quotes comes back unchanged, arguments
                                // and all.
                                if (!string.IsNullOrEmpty(currentValue))
                                    currentValue = currentValue.Split(new string[] { "\"" }, StringSplitOptions.RemoveEmptyEntries)[0];
                            }
                        }
                    } catch {
                        //ignore
                    }

                    // This conversion is outside the try: a null currentValue becomes null for
                    // string but throws InvalidCastException for a value type such as bool.
                    return (T)Convert.ChangeType(currentValue, typeof (T));
                // The WatchFolder default is a fixed absolute path, not one built from an
                // environment variable.
                case "WATCHFOLDER":
                    // Falls back to the fixed ProgramData watch path when nothing is stored.
                    return GetRegistryValueSpecialization((T)Convert.ChangeType(@"C:\ProgramData\Assimilator\Watch", typeof(T)), "WatchFolder");
                case "ENABLED":
                    // The default is converted before the stored value is looked at, so a T that
                    // cannot hold it fails even when a value exists; for example, Enabled read as
                    // string turns false into "False".
                    return GetRegistryValueSpecialization((T)Convert.ChangeType(false, typeof(T)), "Enabled");
                case "DESTINATIONS":
                    return GetRegistryValueSpecialization((T)Convert.ChangeType(string.Empty, typeof(T)), "Destinations");
                case "EXTENSIONS":
                    // The default extension list is separated by semicolons with spaces.
                    return GetRegistryValueSpecialization((T)Convert.ChangeType(".mov; .mp4", typeof(T)), "Extensions");
                case "PROJECT":
                    return GetRegistryValueSpecialization((T)Convert.ChangeType(string.Empty, typeof(T)), "Project");
                case "GROUP":
                    // The group name defaults to a date pattern built from tokens, and the
                    // timeline to the source name.
                    return GetRegistryValueSpecialization((T)Convert.ChangeType("{YYYY}-{MM}-{DD}", typeof(T)), "Group");
                case "TIMELINE":
                    return GetRegistryValueSpecialization((T)Convert.ChangeType("{Source Name}", typeof(T)), "Timeline");
                default:
                    ThrowArgumentException("Setting Detail: " + settingDetail + " does not exists");
                    return (T)Convert.ChangeType(string.Empty, typeof (T));
            }
        }

        /// <summary>
        /// WatchFolder and InstallLocation are read-only through this class.
        /// </summary>
        public override void SetValue<T>(T newValue, string settingDetail) {
            if (string.IsNullOrWhiteSpace(settingDetail))
                throw new ArgumentException("The provided string is empty");

            switch (settingDetail.ToUpperInvariant()) {
                case "ENABLED":
                    // The type check comes before the write for every case, so a wrongly typed
                    // value is refused before anything reaches the registry: Enabled takes bool
                    // and the five text details take string.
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
                case "PROJECT":
                    ValidateIsOfType<T>(typeof(string));
                    SetRegistryKeyValue(newValue, "Project");
                    break;
                case "GROUP":
                    ValidateIsOfType<T>(typeof(string));
                    SetRegistryKeyValue(newValue, "Group");
                    break;
                case "TIMELINE":
                    ValidateIsOfType<T>(typeof(string));
                    SetRegistryKeyValue(newValue, "Timeline");
                    break;
                // WatchFolder and InstallLocation have no case and arrive here with unknown names.
                default:
                    ThrowArgumentException("Setting Detail: " + settingDetail + " does not exists");
                    break;
            }
        }

        /// <summary>
        /// Deleting sends Extensions, Group or Timeline back to their defaults above.
        /// </summary>
        public override void DeleteValue(string settingDetail) {
            if (string.IsNullOrWhiteSpace(settingDetail))
                throw new ArgumentException("The provided string is empty");

            // Enabled, Destinations, Project, WatchFolder and InstallLocation cannot be deleted
            // and fall to the default branch.
            switch (settingDetail.ToUpperInvariant()) {
                case "EXTENSIONS":
                    DeleteRegistryKeyValue("Extensions");
                    break;
                case "GROUP":
                    DeleteRegistryKeyValue("Group");
                    break;
                case "TIMELINE":
                    DeleteRegistryKeyValue("Timeline");
                    break;
                default:
                    ThrowArgumentException("Setting Detail: " + settingDetail + " does not exists");
                    break;
            }
        }
    }
}
