/*
 * Reads and writes one string setting through the base class. Both paths check that T is string,
 * and the read passes an empty string as the default.
 */
#region

using System;

#endregion

namespace BrateNix.Setting {
    public class CustomOrganizeElements : SpecificSettingBase {
        public override T GetValue<T>() {
            ValidateIsString<T>();
            return GetRegistryValue((T)Convert.ChangeType(string.Empty, typeof (T)));
        }

        public override void SetValue<T>(T newValue) {
            ValidateIsString<T>();
            SetRegistryKeyValue(newValue);
        }
    }
}
