/*
 * Reads, writes and deletes one string setting with an empty default. The getter and the setter
 * check for string in two different ways before reaching the base class.
 */
#region

using System;

#endregion

namespace BrateNix.Setting {
    public class HideDisks : SpecificSettingBase {
        public override T GetValue<T>() {
            ValidateIsOfType<T>(typeof (string));
            return GetRegistryValue((T)Convert.ChangeType(string.Empty, typeof (T)));
        }

        public override void SetValue<T>(T newValue) {
            ValidateIsString<T>();
            SetRegistryKeyValue(newValue);
        }

        public override void DeleteValue() {
            DeleteRegistryKeyValue();
        }
    }
}
