/*
 * Reads and writes one true/false setting that defaults to false. The getter checks the type
 * argument, while the setter passes the value itself to the check.
 */
#region

using System;

#endregion

namespace BrateNix.Setting {
    internal class DebugLoggingEnabled : SpecificSettingBase {
        public override T GetValue<T>() {
            ValidateIsBoolean<T>();
            return GetRegistryValue((T)Convert.ChangeType(false, typeof (T)));
        }

        public override void SetValue<T>(T newValue) {
            ValidateIsBoolean(newValue);
            SetRegistryKeyValue(newValue);
        }
    }
}
