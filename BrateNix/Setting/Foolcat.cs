/*
 * Reads, writes and deletes Foolcat integration settings, choosing the registry value name by
 * matching the detail name case-insensitively in each of three switch-based methods. Most details
 * go through the base class helpers for this setting's key, and reads pass in a default converted
 * to T. InstallLocation is read straight from the HKEY_CLASSES_ROOT open command and has no write
 * or delete path. Each method rejects a blank detail name before switching, and the accepted names
 * differ between reading, writing and deleting.
 */
#region

using Microsoft.Win32;
using System;

#endregion

namespace BrateNix.Setting {
    internal class Foolcat : SpecificSettingBase {
        /// <summary>
        /// InstallLocation comes from the shell open command under HKEY_CLASSES_ROOT, not from this
        /// setting's own key.
        /// </summary>
        public override T GetValue<T>(string settingDetail) {
            // Null, empty and whitespace-only names are rejected with ArgumentException before any
            // registry access.
            if (string.IsNullOrWhiteSpace(settingDetail))
                throw new ArgumentException("The provided string is empty");

            // ToUpperInvariant makes the match culture-independent, so "installLocation" and
            // "INSTALLLOCATION" both reach the first case.
            switch (settingDetail.ToUpperInvariant()) {
                case "INSTALLLOCATION":
                    // Stays null when the key is absent or reading fails, so callers must handle
                    // null.
                    string currentValue = null;
                    // Any exception while opening or reading the key is swallowed, leaving
                    // currentValue as it was when the failure happened.
                    try {
                        using (var key = Registry.ClassesRoot.OpenSubKey(@"Foolcat\shell\open\command")) {
                            if (key != null) {
                                // GetValue with a null name reads the key's default value; the
                                // string.Empty fallback keeps ToString from running on null when
                                // that value is missing.
                                currentValue = key.GetValue(null, string.Empty)
                                    .ToString();
                                // For a command such as "C:\App\Foolcat.exe" "%1", splitting on
                                // quotes with empty entries dropped puts the executable path
                                // first; an unquoted command has no quotes to split on and is kept
                                // whole, arguments included.
                                if (!string.IsNullOrEmpty(currentValue))
                                    currentValue = currentValue.Split(new[] { '"' }, StringSplitOptions.RemoveEmptyEntries)[0];
                            }
                        }
                    } catch {
                        //ignore
                    }
                    // Convert.ChangeType passes a null string through for reference types but
                    // throws InvalidCastException for value types, and this conversion sits
                    // outside the try.
                    return (T)Convert.ChangeType(currentValue, typeof(T));
                case "ENABLED":
                    // Each default is converted to T before the registry is read, so T must accept
                    // it: asking for ReportName as bool throws FormatException here, because
                    // "{Source Name}" is not a bool.
                    return GetRegistryValueSpecialization((T)Convert.ChangeType(false, typeof(T)), "Enabled");
                case "DESTINATIONS":
                    return GetRegistryValueSpecialization((T)Convert.ChangeType(string.Empty, typeof(T)), "Destinations");
                case "REPORTLOCATION":
                    return GetRegistryValueSpecialization((T)Convert.ChangeType(string.Empty, typeof(T)), "ReportLocation");
                case "REPORTNAME":
                    // The report name defaults to the "{Source Name}" token.
                    return GetRegistryValueSpecialization((T)Convert.ChangeType("{Source Name}", typeof(T)), "ReportName");
                case "REPORTDESCRIPTION":
                    return GetRegistryValueSpecialization((T)Convert.ChangeType(string.Empty, typeof(T)), "ReportDescription");
                default:
                    ThrowArgumentException("Setting Detail: " + settingDetail + " does not exists");
                    return (T)Convert.ChangeType(string.Empty, typeof(T));
            }
        }

        /// <summary>
        /// InstallLocation cannot be set here because it belongs to the external application's
        /// registration.
        /// </summary>
        public override void SetValue<T>(T newValue, string settingDetail) {
            if (string.IsNullOrWhiteSpace(settingDetail))
                throw new ArgumentException("The provided string is empty");

            switch (settingDetail.ToUpperInvariant()) {
                case "ENABLED":
                    // Enabled accepts only bool and the four report details only string;
                    // InstallLocation has no case and lands in the default branch like an unknown
                    // name.
                    ValidateIsOfType<T>(typeof(bool));
                    SetRegistryKeyValue(newValue, "Enabled");
                    break;
                case "DESTINATIONS":
                    ValidateIsOfType<T>(typeof(string));
                    SetRegistryKeyValue(newValue, "Destinations");
                    break;
                case "REPORTLOCATION":
                    ValidateIsOfType<T>(typeof(string));
                    SetRegistryKeyValue(newValue, "ReportLocation");
                    break;
                case "REPORTNAME":
                    ValidateIsOfType<T>(typeof(string));
                    SetRegistryKeyValue(newValue, "ReportName");
                    break;
                case "REPORTDESCRIPTION":
                    ValidateIsOfType<T>(typeof(string));
                    SetRegistryKeyValue(newValue, "ReportDescription");
                    break;
                default:
                    ThrowArgumentException("Setting Detail: " + settingDetail + " does not exists");
                    break;
            }
        }

        /// <summary>
        /// Only the report location and report name can be deleted, which sends them back to their
        /// defaults.
        /// </summary>
        public override void DeleteValue(string settingDetail) {
            if (string.IsNullOrWhiteSpace(settingDetail))
                throw new ArgumentException("The provided string is empty");

            // Enabled, Destinations and ReportDescription have no delete case and reach the
            // default branch.
            switch (settingDetail.ToUpperInvariant()) {
                case "REPORTLOCATION":
                    DeleteRegistryKeyValue("ReportLocation");
                    break;
                case "REPORTNAME":
                    DeleteRegistryKeyValue("ReportName");
                    break;
                default:
                    ThrowArgumentException("Setting Detail: " + settingDetail + " does not exists");
                    break;
            }
        }
    }
}
